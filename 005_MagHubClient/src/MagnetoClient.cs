using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubShared;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Messaging.Messages;
using Newtonsoft.Json;

namespace MagHubClient
{
	/// <summary>
	/// The console (Magneto) side of PingPlotter Cloud: a hub connection like an agent's (at the hub's /magneto) that sends
	/// the console's messages for its agents from the outbox and hands their answers to whoever waits for them, and the
	/// hub's web API (api/magneto/...) for the account's agents and their config links.
	/// </summary>
	public class MagnetoClient : ClientBase
	{
		private class MagnetoConnection : SentinelConnection
		{
			public MagnetoConnection(string uniqueID, string securityKey, string machineID, string version, int platform, long lastMessageReceivedID, CancellationToken shutdownToken)
				: base(uniqueID, securityKey, machineID, version, platform, lastMessageReceivedID, shutdownToken)
			{
			}

			protected override string SocketPath => "magneto";
		}

		public event Action<MagHubClientConnectionState> ConnectionStateChanged;

		/// <summary>
		/// A message from an agent that nobody waits for.
		/// </summary>
		public event Action<object> MessageReceived;

		public readonly string MagnetoUniqueID;
		public readonly BufferBlock<object> MagnetoMessageOutboxQueue = new BufferBlock<object>();

		private readonly string _securityKey;
		private readonly string _machineID;
		private readonly string _versionString;
		private readonly int _platform;
		private long _lastMsgReceivedID;
		private readonly BufferBlockInjector _bufferBlockInjector = new BufferBlockInjector();
		private readonly CancellationTokenSource _magnetoClientShuttingDownToken = new CancellationTokenSource();
		private Task _connectionMaintainerTask;
		private MagHubClientConnectionState _connectionState;

		public MagHubClientConnectionState ConnectionState
		{
			get => _connectionState;
			private set
			{
				if (_connectionState != value)
				{
					_connectionState = value;
					ConnectionStateChanged?.Invoke(value);
				}
			}
		}

		public string LastConnectionErrorMessage { get; private set; }

		public MagnetoClient(MagHubConfigUrl magHubConfigUrl, string machineID, string version, int platform, long lastMessageReceived, HttpClient httpClient = null)
			: base(magHubConfigUrl, httpClient)
		{
			MagnetoUniqueID = magHubConfigUrl.UniqueID;
			_securityKey = magHubConfigUrl.SecurityKey;
			_machineID = machineID;
			_versionString = version;
			_platform = platform;
			_lastMsgReceivedID = lastMessageReceived;
		}

		public void StartConnectionMaintainer()
		{
			if (_connectionMaintainerTask == null)
				_connectionMaintainerTask = Task.Run(ConnectionMaintainer);
		}

		private async Task ConnectionMaintainer()
		{
			CancellationToken shuttingDown = _magnetoClientShuttingDownToken.Token;
			var inbox = new ActionBlock<object>(msg =>
			{
				if (!_bufferBlockInjector.ReleaseAwaitersAndPossiblyHandle(msg))
					MessageReceived?.Invoke(msg);
			});

			while (!shuttingDown.IsCancellationRequested)
			{
				var connection = new MagnetoConnection(MagnetoUniqueID, _securityKey, _machineID, _versionString, _platform, _lastMsgReceivedID, shuttingDown);
				var connectionClosed = new TaskCompletionSource<object>();
				connection.Closed += _ => connectionClosed.TrySetResult(null);
				try
				{
					ConnectionState = MagHubClientConnectionState.AttemptingConnection;
					await connection.Connect(HubEndPoint, WebSocketFactory);
					connection.ConsumeInbox(inbox);
					ConnectionState = MagHubClientConnectionState.ConnectionEstablished;

					while (!connectionClosed.Task.IsCompleted)
					{
						Task<bool> outboxReady = MagnetoMessageOutboxQueue.OutputAvailableAsync(shuttingDown);
						if (await Task.WhenAny(outboxReady, connectionClosed.Task) == outboxReady && await outboxReady
							&& MagnetoMessageOutboxQueue.TryReceive(out object msg))
							await connection.SendMessageAsync(msg);
					}
					_lastMsgReceivedID = connection.LastMessageReceivedID;
				}
				catch (Exception ex) when (!shuttingDown.IsCancellationRequested)
				{
					FailHubCurrentEndpoint();
					LastConnectionErrorMessage = ex.Message;
				}
				catch (Exception)
				{
					// shutting down
				}

				ConnectionState = MagHubClientConnectionState.Disconnected;
				await Task.Delay(TimeSpan.FromSeconds(2.5), shuttingDown).ContinueWith(_ => { });
			}
		}

		/// <summary>
		/// Sends a message for an agent and waits for the agent's answer. The hub routes it to the agents of this
		/// console's cluster (<paramref name="onlyClusterRoutable"/> asks this client for nothing more).
		/// </summary>
		public async Task<TMsgType> SendMessageWithExpectedResponse<TMsgType>(CancellationToken cancellationToken, object msg, Func<TMsgType, bool> expectedMsgPredicate, bool onlyClusterRoutable = false)
		{
			Task<TMsgType> response = _bufferBlockInjector.WaitForResponse(expectedMsgPredicate, false, cancellationToken);
			await MagnetoMessageOutboxQueue.SendAsync(msg, cancellationToken);
			return await response;
		}

		public Task<SentinelInfo[]> GetClusterSentinels() => CallHubApiAsync<SentinelInfo[]>("sentinels", null);

		public Task<SentinelInfo> CreateSentinel(string sentinelName) => CallHubApiAsync<SentinelInfo>("createsentinel", new { Name = sentinelName });

		public Task DeleteSentinel(string sentinelUniqueID, bool shouldUninstall) => CallHubApiAsync<object>("deletesentinel", new { SentinelUniqueID = sentinelUniqueID, Uninstall = shouldUninstall });

		public Task UpdateSentinelName(string sentinelUniqueID, string newName) => CallHubApiAsync<object>("renamesentinel", new { SentinelUniqueID = sentinelUniqueID, Name = newName });

		public Task ForceReconnect(string sentinelUniqueID) => CallHubApiAsync<object>("reconnectsentinel", new { SentinelUniqueID = sentinelUniqueID });

		/// <summary>
		/// The agent's sessions, those of them this console follows, and the agent.
		/// </summary>
		public Task<(int, int, SentinelInfo)> GetSentinelInfo(long sentinelID) => CallHubApiAsync<(int, int, SentinelInfo)>("sentinelinfo", new { SentinelID = sentinelID });

		public async Task<(bool, string)> SendMagicLink(string email, string callbackUrl) => ToResult(await CallHubApiAsync<MagicAgentEnablementResponse>("magiclink", new { Email = email, CallbackUrl = callbackUrl }));

		public async Task<(bool, string)> GetAutoSentinelConfigLink() => ToResult(await CallHubApiAsync<MagicAgentEnablementResponse>("autosentinelconfiglink", null));

		public async Task<(bool, string)> GetSentinelConfigLink(string sentinelUniqueID) => ToResult(await CallHubApiAsync<MagicAgentEnablementResponse>("sentinelconfiglink", new { SentinelUniqueID = sentinelUniqueID }));

		private static (bool, string) ToResult(MagicAgentEnablementResponse response) => (response.Success, response.Success ? response.SentinelConfigUrl : response.ErrorMessage);

		private async Task<T> CallHubApiAsync<T>(string action, object content)
		{
			var uri = new Uri(HubEndPoint, $"api/magneto/{action}?id={Uri.EscapeDataString(MagnetoUniqueID ?? "")}&key={Uri.EscapeDataString(_securityKey ?? "")}");
			using (var body = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json"))
			using (HttpResponseMessage response = await HttpClient.PostAsync(uri, body))
			{
				response.EnsureSuccessStatusCode();
				return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
			}
		}

		public void Close()
		{
			_magnetoClientShuttingDownToken.Cancel();
		}
	}
}
