using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MagHubShared.Messaging;
using MagHubShared.Serialization;

namespace MagHubShared.ClientConnection
{
    /// <summary>
    /// Hub messages on a websocket, one binary websocket message each: the message type's
    /// <see cref="MagHubMessageTypeAttribute"/> (root type, sub type), the message id (8 bytes, little-endian;
    /// 0 when the sender does not number it), then the MessagePack body.
    /// </summary>
    public class MessageReaderWriter
    {
        private const int HeaderLength = 10;

        private static readonly Dictionary<(MagHubMessageRootType, byte), Type> MessageTypes = typeof(MessageReaderWriter).Assembly.GetTypes()
            .Select(t => (Type: t, Header: t.GetCustomAttribute<MagHubMessageTypeAttribute>()))
            .Where(t => t.Header != null)
            .ToDictionary(t => (t.Header.MessageType, t.Header.MessageSubType), t => t.Type);

        private readonly WebSocket _socket;
        private readonly ISerializer _serializer;
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// How long a read waits for the next message before it gives the connection up.
        /// </summary>
        public TimeSpan Timeout { get; set; } = System.Threading.Timeout.InfiniteTimeSpan;

        public MessageReaderWriter(WebSocket socket, ISerializer serializer)
        {
            _socket = socket;
            _serializer = serializer;
        }

        public async Task WriteAsync(object message, long messageID = 0, CancellationToken cancellationToken = default)
        {
            var header = message.GetType().GetCustomAttribute<MagHubMessageTypeAttribute>()
                ?? throw new ArgumentException($"{message.GetType().Name} has no {nameof(MagHubMessageTypeAttribute)}");
            byte[] body = _serializer.Pack(message);
            byte[] frame = new byte[HeaderLength + body.Length];
            frame[0] = (byte)header.MessageType;
            frame[1] = header.MessageSubType;
            BinaryPrimitives.WriteInt64LittleEndian(frame.AsSpan(2), messageID);
            body.CopyTo(frame, HeaderLength);

            await _writeLock.WaitAsync(cancellationToken);
            try
            {
                await _socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, cancellationToken);
            }
            finally
            {
                _writeLock.Release();
            }
        }

        /// <summary>
        /// The next message and its id; a null message when the other side closed the connection.
        /// Throws <see cref="TimeoutException"/> when no message came within <see cref="Timeout"/>.
        /// </summary>
        public async Task<(object Message, long MessageID)> ReadAsync(CancellationToken cancellationToken = default)
        {
            ArraySegment<byte> frame;
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                timeout.CancelAfter(Timeout);
                try
                {
                    (_, frame) = await _socket.ReceiveBinaryMessageAsync(timeout.Token);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    throw new TimeoutException($"No hub message within {Timeout}");
                }
            }

            if (frame.Array == null)
                return (null, 0);
            if (frame.Count < HeaderLength || !MessageTypes.TryGetValue(((MagHubMessageRootType)frame[0], frame[1]), out Type type))
                throw new InvalidDataException($"Unknown hub message type {(frame.Count > 1 ? $"{frame[0]}.{frame[1]}" : "(no header)")}");

            long messageID = BinaryPrimitives.ReadInt64LittleEndian(frame.AsSpan(2));
            return (_serializer.Unpack(type, frame.Slice(HeaderLength).ToArray()), messageID);
        }
    }
}
