using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubShared.ClientConnection;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Serialization;

namespace MagHubClient
{
	/// <summary>
	/// One websocket connection of an agent (sentinel) to the hub: the connect handshake, then the hub's messages
	/// into an inbox and the agent's messages out, until either side ends it.
	/// </summary>
	public class SentinelConnection
	{
		public event Action<Exception> ContextException;
		public event Action<SentinelConnection> Closed;

		private readonly ConnectMessage _connectMessage;
		private readonly CancellationToken _shutdownToken;
		private WebSocket _socket;
		private int _closed;

		public MessageReaderWriter MessageReaderWriter { get; private set; }

		/// <summary>
		/// Id of the last numbered message received from the hub (at first, the one this connection was made with).
		/// </summary>
		public long LastMessageReceivedID { get; private set; }

		/// <summary>
		/// The hub's websocket path for this kind of client.
		/// </summary>
		protected virtual string SocketPath => "sentinel";

		public bool IsConnected => Volatile.Read(ref _closed) == 0 && _socket?.State == WebSocketState.Open;

		public SentinelConnection(string uniqueID, string securityKey, string machineID, string version, int platform, long lastMessageReceivedID, CancellationToken shutdownToken)
		{
			_connectMessage = new ConnectMessage
			{
				UniqueID = uniqueID,
				SecurityKey = securityKey,
				MachineID = machineID,
				Version = version,
				Platform = platform,
				LastMessageReceivedID = lastMessageReceivedID
			};
			LastMessageReceivedID = lastMessageReceivedID;
			_shutdownToken = shutdownToken;
		}

		public async Task<ConnectResponseMessage> Connect(Uri hubEndPoint, Func<ClientWebSocket> webSocketFactory)
		{
			ClientWebSocket socket = webSocketFactory();
			_socket = socket;
			try
			{
				var socketUri = new UriBuilder(hubEndPoint) { Scheme = hubEndPoint.Scheme == Uri.UriSchemeHttps ? "wss" : "ws", Path = SocketPath }.Uri;
				await socket.ConnectAsync(socketUri, _shutdownToken);
				MessageReaderWriter = new MessageReaderWriter(socket, Serializer.Instance);
				await MessageReaderWriter.WriteAsync(_connectMessage, 0, _shutdownToken);

				var (message, _) = await MessageReaderWriter.ReadAsync(_shutdownToken);
				var response = message as ConnectResponseMessage
					?? throw new InvalidDataException($"The hub answered the connect with {message?.GetType().Name ?? "a close"}");
				if (response.Result != StreamConnectionResult.Accepted)
					throw new ClientRejectedException(response.Result, response.ErrorMessage);
				return response;
			}
			catch
			{
				Close();
				throw;
			}
		}

		/// <summary>
		/// Reads the hub's messages into the inbox until the connection ends.
		/// </summary>
		public void ConsumeInbox(ITargetBlock<object> inbox)
		{
			Task.Run(async () =>
			{
				try
				{
					while (!_shutdownToken.IsCancellationRequested)
					{
						var (message, messageID) = await MessageReaderWriter.ReadAsync(_shutdownToken);
						if (message == null)
							break;
						if (messageID != 0)
							LastMessageReceivedID = messageID;
						if (message is HeartbeatMessage)
							continue;
						if (!await inbox.SendAsync(message))
							break;
					}
				}
				catch (Exception ex)
				{
					if (!_shutdownToken.IsCancellationRequested)
						ContextException?.Invoke(ex);
				}
				finally
				{
					Close();
				}
			});
		}

		public void SendMessage(object msg)
		{
			_ = SendMessageAsync(msg);
		}

		public async Task<bool> SendMessageAsync(object msg)
		{
			try
			{
				await MessageReaderWriter.WriteAsync(msg, 0, _shutdownToken);
				return true;
			}
			catch (Exception ex)
			{
				if (!_shutdownToken.IsCancellationRequested)
					ContextException?.Invoke(ex);
				return false;
			}
		}

		public void Close()
		{
			if (Interlocked.Exchange(ref _closed, 1) != 0)
				return;

			_socket?.Abort();
			_socket?.Dispose();
			Closed?.Invoke(this);
		}
	}
}
