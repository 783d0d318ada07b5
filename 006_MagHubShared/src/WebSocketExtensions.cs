/*
 * Reassembles one complete WebSocket message from possibly several ReceiveAsync fragments,
 * returning it as a MemoryStream, a byte segment, a string, or an object unpacked with an
 * ISerializer. The three reading methods share one loop: read into a fixed-size buffer, return at
 * once if the frame has the wrong type, and copy fragments into a MemoryStream only when the first
 * fragment is not the last. ReceiveAsync<T> builds on ReceiveMemoryStreamAsync. Each call
 * allocates its own buffer, so calls share no state, but calls on one socket must not overlap
 * because a WebSocket allows only one receive at a time.
 */
using System;
using System.Text;
using System.Net.WebSockets;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using MagHubShared.Serialization;

namespace MagHubShared
{
    public static class WebSocketExtensions
    {
        /// <summary>
        /// Messages longer than this are still read whole, through several receive calls.
        /// </summary>
        private const int BUFFER_SIZE = 10*1024; /// 10 KBytes

        /// <summary>
        /// This attempts to read a complete websocket message from the stream with type T.  This composes the asynchronous calls
        /// to webSocket.ReceiveAsync to return a complete message.
        /// </summary>
        public static async Task<(WebSocketReceiveResult,T)> ReceiveAsync<T>(this WebSocket webSocket, ISerializer serializer, CancellationToken cancelToken = default(CancellationToken), int bufferSize = BUFFER_SIZE)
        {
            // A null stream means the message was not binary, such as a Close frame, so T stays
            // default and the caller must check res.MessageType.
            var (res, ms) = await ReceiveMemoryStreamAsync(webSocket, cancelToken, bufferSize);
            if (ms == null) {
                return (res, default(T));
            }

            try
            {
                //this is faster than serializer.Unpack(ms.ToArray())
                return (res, serializer.Unpack<T>(ms));
            } finally {
                // Runs even when Unpack throws, so the stream is released on both paths.
                ms?.Dispose();
            }
        }

        /// <summary>
        /// Returns true for every other state, including None, Connecting, CloseSent and
        /// CloseReceived.
        /// </summary>
        public static bool IsSafeToClose(this WebSocket webSocket)
        {
            return webSocket.State != WebSocketState.Aborted && webSocket.State != WebSocketState.Closed;
        }

        /// <summary>
        /// This attempts to read a complete websocket message from the stream into a returned MemoryStream.
        /// </summary>
        public static async Task<(WebSocketReceiveResult,MemoryStream)> ReceiveMemoryStreamAsync(this WebSocket webSocket, CancellationToken cancelToken = default(CancellationToken), int bufferSize = BUFFER_SIZE)
        {
            MemoryStream ms = null;
            var buffer = new ArraySegment<byte>(new byte[bufferSize]);
            WebSocketReceiveResult res;
            do
            {
                res = await webSocket.ReceiveAsync(buffer, cancelToken);
                // Text and Close frames give a null stream; the result still holds the frame type
                // and, for Close, the close status.
                if (res.MessageType != WebSocketMessageType.Binary)
                    return (res, null);

                // Single-fragment fast path: the stream wraps the receive buffer without copying;
                // for example, a 300-byte message gives a stream over bytes 0 to 299 of that
                // array.
                if (ms == null && res.EndOfMessage)
                {
                    return (res, new MemoryStream(buffer.Array, buffer.Offset, res.Count));
                }
                if (ms == null)
                {
                    ms = new MemoryStream();
                }
                // Only res.Count bytes are valid, and the next receive overwrites the buffer, so
                // the bytes are copied before looping again.
                ms.Write(buffer.Array, buffer.Offset, res.Count);
            } while (!res.EndOfMessage);

            // Rewinds, because Write left the position at the end and the caller reads from the
            // first byte.
            ms.Seek(0, SeekOrigin.Begin);
            return (res, ms);
        }

        /// <summary>
        /// This attempts to read a complete binary websocket message from the stream into a returned byte segment.
        /// </summary>
        public static async Task<(WebSocketReceiveResult,ArraySegment<byte>)> ReceiveBinaryMessageAsync(this WebSocket webSocket, CancellationToken cancelToken = default(CancellationToken), int bufferSize = BUFFER_SIZE)
        {
            MemoryStream ms = null;
            try
            {
                var buffer = new ArraySegment<byte>(new byte[bufferSize]);
                WebSocketReceiveResult res;
                do
                {
                    res = await webSocket.ReceiveAsync(buffer, cancelToken);
                    // default(ArraySegment<byte>) has a null Array and Count 0, so callers must
                    // check the frame type before using the segment.
                    if (res.MessageType != WebSocketMessageType.Binary)
                        return (res, default(ArraySegment<byte>));

                    if (ms == null && res.EndOfMessage)
                    {
                        // The segment points into this call's own buffer, which nothing else
                        // reuses, so no copy is needed.
                        return (res, new ArraySegment<byte>(buffer.Array, buffer.Offset, res.Count));
                    }
                    if (ms == null)
                    {
                        ms = new MemoryStream();
                    }
                    ms.Write(buffer.Array, buffer.Offset, res.Count);
                } while (!res.EndOfMessage);

                ms.Seek(0, SeekOrigin.Begin);
                // ToArray copies the gathered bytes before the finally disposes ms; for example,
                // 25000 bytes with the default size can arrive as 10240 + 10240 + 4520.
                return (res, new ArraySegment<byte>(ms.ToArray()));
            } finally {
                ms?.Dispose();
            }
        }

        /// <summary>
        /// This attempts to read a complete text websocket message from the stream into a returned string.
        /// </summary>
        public static async Task<(WebSocketReceiveResult,string)> ReceiveStringMessageAsync(this WebSocket webSocket, Encoding encoding = null, CancellationToken cancelToken = default(CancellationToken), int bufferSize = BUFFER_SIZE)
        {
            MemoryStream ms = null;
            // UTF-8 unless the caller passes another encoding.
            encoding = encoding ?? Encoding.UTF8;
            try
            {
                var buffer = new ArraySegment<byte>(new byte[bufferSize]);
                WebSocketReceiveResult res;
                do
                {
                    res = await webSocket.ReceiveAsync(buffer, cancelToken);
                    if (res.MessageType != WebSocketMessageType.Text)
                        return (res, null);

                    if (ms == null && res.EndOfMessage)
                    {
                        // One fragment holds the whole message, so it is decoded straight from the
                        // buffer.
                        return (res, encoding.GetString(buffer.Array, buffer.Offset, res.Count));
                    }
                    if (ms == null)
                    {
                        ms = new MemoryStream();
                    }
                    // Bytes are gathered before decoding, so a multi-byte character split across
                    // two fragments is still decoded whole.
                    ms.Write(buffer.Array, buffer.Offset, res.Count);
                } while (!res.EndOfMessage);

                ms.Seek(0, SeekOrigin.Begin);
                return (res, encoding.GetString(ms.ToArray()));
            } finally {
                ms?.Dispose();
            }
        }
    }
}
