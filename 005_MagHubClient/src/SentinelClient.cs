/*
 * Keeps one sentinel's connection to the hub alive and routes its messages. A background
 * maintainer loop connects, waits for the connection to close, then reconnects, and it stops only
 * on shutdown or when the hub reports the sentinel disabled or deleted. Each connection fills its
 * own short-lived queue, which is linked into one shared, single-slot queue. That queue is exposed
 * as a hot observable, and it also feeds a waiter mechanism for callers expecting a reply.
 * Outbound sends go through whichever connection is current and are dropped while disconnected. A
 * locked list tracks per-session sync state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubClient;
using MagHubShared;
using MagHubShared.ClientConnection;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;

namespace MagHubClient
{
	public class SentinelClient : ClientBase
	{
		public event Action<Exception, bool> ContextException;
		public event Action<CloseMessage> SentinelSessionClosed;
		public event Action<SentinelSessionSyncState[]> SyncStatesUpdated;
		public event Action<StreamConnectionResult> ConnectionRejected;
		public event Action ConnectionEstablished;
		public event Action Closed;
		public event Action<MagHubClientConnectionState> ConnectionStateChanged;

		public readonly string SentinelUniqueID;
		private readonly string SentinelKey;
		private SentinelConnection _sentinelConnection;
		public long SentinelID { get; private set; }

		public bool IsConnected => _sentinelConnection?.IsConnected ?? false;

		private MagHubClientConnectionState _connectionState { get; set; }

		public MagHubClientConnectionState ConnectionState
		{
			get => _connectionState;
			set
			{
				if (_connectionState != value)
				{
					_connectionState = value;
					ConnectionStateChanged?.Invoke(value);
				}
			}
		}

		public string LastConnectionErrorMessage { get; private set; }

		private long _lastMsgReceivedID;
		private readonly string _machineID;
		private readonly string _versionString;
		private readonly int _platform;
		private readonly Func<IClientInfo> _clientDetailsGetter;
		private readonly TimeSpan? _heartbeatInterval;

		public readonly IConnectableObservable<object> MessageInboxObservable;
		private readonly BufferBlock<object> _currentMessageBeingProcessedQueue;
		private readonly List<SentinelSessionSyncState> _sessionSyncStates = new List<SentinelSessionSyncState>();
		private readonly CompositeDisposable _reactiveStreamDisposables = new CompositeDisposable();

		private Task _connectionMaintainerTask;
		private readonly CancellationTokenSource _sentinelClientShuttingDownToken = new CancellationTokenSource();

		/// <summary>
		/// Starts five minutes in the past so the very first connection error is reported at once
		/// instead of being throttled.
		/// </summary>
		private DateTimeOffset _lastConnectionErrorLogged = DateTimeOffset.UtcNow - TimeSpan.FromMinutes(5);
		private CancellationTokenSource _connectionCancellationToken;
		private BufferBlockInjector _bufferBlockInjector;

		public SentinelClient(MagHubConfigUrl magHubConfigUrl, string machineID, string version, int platform,
			long lastMessageReceived, Func<IClientInfo> clientDetailsGetter = null, HttpClient httpClient = null,
			TimeSpan? heartbeatInterval = null
			) : base(magHubConfigUrl, httpClient)
		{
			// The default builds client info from the constructor arguments, so SendClientDetails
			// works without a caller-supplied getter.
			_clientDetailsGetter = clientDetailsGetter ?? (() => new SentinelInfo { UniqueID = magHubConfigUrl.UniqueID, MachineID = machineID, MachineName = Environment.MachineName, Version = version, Platform = platform });
			_heartbeatInterval = heartbeatInterval;

			_lastMsgReceivedID = lastMessageReceived;
			_machineID = machineID;
			_versionString = version;
			_platform = platform;

			// A capacity of one means the shared queue holds a single message at a time; a
			// connection's queue can only push the next message after the current one has been
			// taken.
			_currentMessageBeingProcessedQueue = new BufferBlock<object>(new DataflowBlockOptions { BoundedCapacity = 1 });
			_bufferBlockInjector = new BufferBlockInjector();
			// Linked before the observable is attached, so each message is first offered to the
			// injector's predicate. If that predicate accepts the message, the no-op block
			// consumes it and it leaves the queue.
			_currentMessageBeingProcessedQueue.LinkTo(new ActionBlock<object>(_ => { }), _bufferBlockInjector.ReleaseAwaitersAndPossiblyHandle);

			// Publish makes one shared subscription to the queue, so all observers see each
			// message once, with close handling done in PostProcessIncomingMessage.
			MessageInboxObservable = _currentMessageBeingProcessedQueue.AsObservable()
				.Select(PostProcessIncomingMessage)
				.Publish();

			// Connects the published stream immediately; Close disposes this connection along with
			// the other reactive subscriptions.
			_reactiveStreamDisposables.Add(MessageInboxObservable.Connect());

			SentinelUniqueID = magHubConfigUrl.UniqueID;
			SentinelKey = magHubConfigUrl.SecurityKey;
		}

		private object PostProcessIncomingMessage(object msg)
		{
			//Ideally this would be handled by a reactive stream filter, but I'm running into issues doing it that way
			if (msg is CloseMessage m)
				SentinelSessionClosed?.Invoke(m);

			return msg;
		}

		public void StartConnectionMaintainer()
		{
			// A second call does nothing while a maintainer task exists.
			if (_connectionMaintainerTask != null)
				return;

			_connectionMaintainerTask = Task.Run(ConnectionMaintainer);
			_connectionMaintainerTask.ContinueWith(t =>
			{
				// Unless shutdown was requested, any end of the maintainer, faulted or not, counts
				// as unexpected. It clears the task, starts a new one, and reports the cause.
				if (!_sentinelClientShuttingDownToken.IsCancellationRequested)
				{
					_connectionMaintainerTask = null;
					StartConnectionMaintainer();

					if (t.Status == TaskStatus.Faulted)
						HandleContextException(new Exception("Sentinel connection maintainer throw exception", t.Exception?.InnerException));
					else
						HandleContextException(new Exception("Sentinel connection maintainer ended unexpectedly"));
				}
			});
		}

		//This is responsible for managing the socket inbox/outbox buffers, connecting, attempting reconnects, etc.
		private async Task ConnectionMaintainer()
		{
			//If Task.Delay sees a passed in TimeSpan that is less than 1 millisecond (1ms) it will always complete immediately.
			TimeSpan nextConnectionDelay = TimeSpan.FromMilliseconds(50);

			while (!_sentinelClientShuttingDownToken.IsCancellationRequested)
			{
				_connectionCancellationToken =
					CancellationTokenSource.CreateLinkedTokenSource(_sentinelClientShuttingDownToken.Token);
				//If something goes wrong with the socket, we cleanup our write buffer queue,
				//but don't close it since it has subscribers
				var pendingMessagesQueue = new BufferBlock<object>(new DataflowBlockOptions { CancellationToken = _connectionCancellationToken.Token });
				// The per-connection queue feeds the shared inbox only until the finally block
				// disposes this link, so a dead connection cannot keep posting into it.
				IDisposable connectionQueuePublisher = pendingMessagesQueue.LinkTo(_currentMessageBeingProcessedQueue);

				try
				{
					//When the connection closes for any reason, we want to reconnect
					var connectionClosedTcs = new TaskCompletionSource<object>();
					// Shutdown also completes this source, so the await on connectionClosedTcs
					// returns even when the connection never raises Closed.
					_sentinelClientShuttingDownToken.Token.Register(() => connectionClosedTcs.TrySetResult(null));

					_sentinelConnection = null;
					await Task.Delay(nextConnectionDelay);
					// Only the first attempt waits 50 ms; every later attempt in this loop waits
					// 2.5 seconds.
					nextConnectionDelay = TimeSpan.FromSeconds(2.5);

					try
					{
						ConnectionState = MagHubClientConnectionState.AttemptingConnection;
						SentinelConnection connection = new SentinelConnection(SentinelUniqueID, SentinelKey, _machineID, _versionString, _platform, _lastMsgReceivedID, _sentinelClientShuttingDownToken.Token);
						connection.ContextException += Connection_ContextException;
						connection.Closed += _ => connectionClosedTcs.TrySetResult(null);

						try
						{
							ConnectResponseMessage connectResponseMessage = await connection.Connect(HubEndPoint, WebSocketFactory);
							SentinelID = connectResponseMessage.SentinelID;
							// A zero SentinelID means the hub accepted the socket but returned no
							// sentinel ID.
							if (SentinelID == 0)
							{
								Console.WriteLine($"Connected to {HubEndPoint}. Sentinel not found (didn't return sentinel ID)");
							}
							else
							{
								Console.WriteLine($"Connected to {HubEndPoint} and confirmed as SentinelID {SentinelID}");
							}
						}
						catch (ClientRejectedException ex) when (!_sentinelClientShuttingDownToken.IsCancellationRequested)
						{
							switch (ex.Reason)
							{
								case StreamConnectionResult.SentinelDisabled:
								case StreamConnectionResult.SentinelDeleted:
									//Don't attempt to reconnect for this reason. Client must re-enable to proceed.
									_sentinelClientShuttingDownToken.Cancel();
									break;
							}

							LastConnectionErrorMessage = ex.Message;
							ConnectionRejected?.Invoke(ex.Reason);
							continue;
						}
						catch (Exception ex) when (!_sentinelClientShuttingDownToken.IsCancellationRequested)
						{
							FailHubCurrentEndpoint();

							bool hasNewErrorMessage = LastConnectionErrorMessage != ex.Message;
							LastConnectionErrorMessage = ex.Message;
							// Repeats of the same error are reported at most once per five
							// minutes; a different message is reported at once. For example, the
							// same timeout every 2.5 s yields one report every five minutes.
							if (DateTimeOffset.UtcNow - _lastConnectionErrorLogged > TimeSpan.FromMinutes(5) || hasNewErrorMessage)
							{
								ContextException?.Invoke(ex, true);
								_lastConnectionErrorLogged = DateTimeOffset.UtcNow;
							}
							continue;
						}

						// The connection starts feeding the pending queue before it becomes
						// current, so IsConnected turns true only once inbound messages have
						// somewhere to go.
						connection.ConsumeInbox(pendingMessagesQueue);
						_sentinelConnection = connection;
						ConnectionState = MagHubClientConnectionState.ConnectionEstablished;

						if (_heartbeatInterval != null)
						{
							// The read timeout is 1.25 times the requested heartbeat interval, so
							// one late heartbeat is tolerated: a 20 s interval gives a 25 s
							// timeout.
							connection.MessageReaderWriter.Timeout = TimeSpan.FromMilliseconds(_heartbeatInterval.Value.TotalMilliseconds * 1.25);
							connection.SendMessage(new SetHeartbeatIntervalMessage { Interval = _heartbeatInterval.Value });
						}
					}
					catch (Exception ex)
					{
						ContextException?.Invoke(ex, true);
						continue;
					}

					ConnectionEstablished?.Invoke();
					await connectionClosedTcs.Task;
					// Remembers the last message ID so the next connection attempt resumes from
					// it.
					_lastMsgReceivedID = _sentinelConnection.LastMessageReceivedID;
				}
				catch (Exception ex)
				{
					if (!_sentinelClientShuttingDownToken.IsCancellationRequested)
						HandleContextException(ex);
				}
				finally
				{
					// Cancelling the linked token also cancels this connection's pending queue;
					// the queue is then completed and unlinked, and the shared inbox stays open
					// for its subscribers.
					if (!_connectionCancellationToken.IsCancellationRequested)
						_connectionCancellationToken.Cancel();
					_connectionCancellationToken.Dispose();
					pendingMessagesQueue?.Complete();
					connectionQueuePublisher.Dispose();
				}
			}
		}

		public void SendClientDetails()
		{
			IClientInfo details = _clientDetailsGetter();

			ClientDetailsMessage msg = new ClientDetailsMessage
			{
				Timestamp = DateTime.UtcNow,
				UniqueID = SentinelUniqueID,
				Platform = (MagHubShared.Messaging.Messages.HubMessages.ClientPlatform)(byte)details.Platform,
				ServiceRunning = details.ServiceRunning,
				Version = details.Version,
				MachineID = details.MachineID,
				MachineName = details.MachineName
			};

			SendOutboundMessage(msg);
		}

		public void SendSentinelNetworkInterfaceData(string requestId = null)
		{
			// Without a caller ID, a fresh GUID tags the result.
			if (string.IsNullOrEmpty(requestId))
				requestId = Guid.NewGuid().ToString();

			SentinelNetworkInterfaceData[] nicData = SentinelNetworkInterfaceHelper.GetNetworkInterfaces();
			Exception targetLookupException = null;
			try
			{
				string nicIdConnectedToCloud = SentinelNetworkInterfaceHelper.GetIdForInterfaceUsedForTarget(HubEndPoint.Host);
				if (!string.IsNullOrEmpty(nicIdConnectedToCloud))
				{
					var connectedInterface = nicData.FirstOrDefault(nic => nic.Id == nicIdConnectedToCloud);
					if (connectedInterface != null)
						connectedInterface.ConnectedWith = true;
				}
			}
			catch (Exception ex)
			{
				targetLookupException = new AggregateException("Error getting NIC for current maghub connection", ex);
			}

			var msg = new SentinelNetworkInterfaceDataResult
			{
				NicData = nicData,
				RequestId = requestId
			};
			// The NIC data is sent even when the target lookup failed; that failure is rethrown
			// only after sending, with ConnectedWith left unset.
			SendOutboundMessage(msg);
			if (targetLookupException != null)
			{
				throw targetLookupException;
			}
		}

		public void UpdateSyncStateList(SentinelSessionSyncState[] syncStates)
		{
			lock (_sessionSyncStates)
			{
				// Each incoming state replaces any stored state with the same SessionUniqueID and
				// is stored as a clone.
				foreach (var state in syncStates)
				{
					_sessionSyncStates.RemoveAll(st => st.SessionUniqueID == state.SessionUniqueID);
					_sessionSyncStates.Add(state.Clone());
				}

				// Then any stored state whose SessionUniqueID is absent from the input is dropped.
				// For stored A, B and input B, C, the list ends as clones of B and C.
				foreach (var existingSyncState in _sessionSyncStates.ToArray())
				{
					if (!syncStates.Any(s => s.SessionUniqueID == existingSyncState.SessionUniqueID))
					{
						_sessionSyncStates.Remove(existingSyncState);
					}
				}
			}

			// Subscribers get the caller's array, not the stored clones, and the event fires
			// outside the lock.
			SyncStatesUpdated?.Invoke(syncStates);
		}

		public void AddSessionSyncState(SentinelSessionSyncState syncState)
		{
			lock (_sessionSyncStates)
				_sessionSyncStates.Add(syncState);
		}

		public SentinelSessionSyncState GetSyncStateForSession(long sessionID)
		{
			lock (_sessionSyncStates)
			{
				var state = _sessionSyncStates.FirstOrDefault(s => s.SessionID == sessionID);
				if (state == null)
				{
					// A missing session is an error, not a null result; the exception carries the
					// session ID plus the sentinel and machine IDs.
					var e = new ArgumentException($"Sentinel client could not find session sync state for session {sessionID}");
					e.Data.Add("SessionID", sessionID);
					AddExtendedExceptionData(e);
					throw e;
				}

				return state;
			}
		}

		private void Connection_ContextException(Exception ex)
		{
			if (!_sentinelClientShuttingDownToken.IsCancellationRequested)
				HandleContextException(ex);
		}

		public Task<TMsgType> WaitForResponse<TMsgType>(
			Func<TMsgType, bool> expectedMsgPredicate = null, bool PeekOnly = false, CancellationToken cancellationToken = default)
		{
			// Delegates to the injector that filters the shared inbox. PeekOnly is passed through
			// unchanged.
			return _bufferBlockInjector.WaitForResponse(expectedMsgPredicate, PeekOnly, cancellationToken);
		}

		public void PostOutboundMessage(object msg)
		{
			// Fire-and-forget: nothing is sent and nothing is reported when disconnected.
			if (IsConnected)
				_sentinelConnection?.SendMessage(msg);
		}

		public Task SendOutboundMessage(object msg)
		{
			if (IsConnected)
				return _sentinelConnection?.SendMessageAsync(msg) ?? Task.FromResult(false);

			Console.WriteLine($"tried to send sentinel message {msg} while socket disconnected");
			return Task.FromResult(false);
		}

		private void AddExtendedExceptionData(Exception exception)
		{
			exception.Data.Add("SentinelUniqueID", SentinelUniqueID);
			exception.Data.Add("MachineID", _machineID);
		}

		private void HandleContextException(Exception ex)
		{
			AddExtendedExceptionData(ex);
			ContextException?.Invoke(ex, false);
		}

		public void SendSidekickTargetLookupResult(SidekickTargetLookupResultMessage msg)
		{
			PostOutboundMessage(msg);
		}

		public void Close()
		{
			// The shutdown token makes Close run only once. It cancels first so the maintainer and
			// its restart continuation stop before the connection is closed and the shared queue
			// is completed.
			if (!_sentinelClientShuttingDownToken.IsCancellationRequested)
			{
				_sentinelClientShuttingDownToken.Cancel();
				try
				{
					Closed?.Invoke();
				}
				catch (Exception ex)
				{
					HandleContextException(ex);
				}
				_sentinelConnection?.Close();
				_reactiveStreamDisposables.Dispose();
				_currentMessageBeingProcessedQueue.Complete();
			}
		}

		public CancellationToken GetConnectionCancellationTokenSource()
		{
			// When the current connection's token is already cancelled, a fresh cancelled token is
			// returned in its place.
			return _connectionCancellationToken.IsCancellationRequested ? new CancellationToken(true) : _connectionCancellationToken.Token;
		}

		public void SendAutoUpdateProgress(string content)
		{
			PostOutboundMessage(new AutoUpdateProgressMessage { ProgressMessage = content });
		}
	}
}
