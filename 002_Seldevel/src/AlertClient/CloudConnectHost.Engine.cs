using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using aka;
using App.Metrics;
using Archive;
using Annotations;
using Caching;
using DeviceDiscovery;
using FileWatch;
using Nito.AsyncEx;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace AlertClient
{
    /// <summary>
    /// The engine: the program's ping server (the service singleton "IPingServer"). It keeps the collectors, the summaries
    /// and the running squad, and hands sessions to the session storage when there is one.
    /// </summary>
    public partial class CloudConnectHost
    {
        private readonly ConcurrentDictionary<string, CallSession> collectorsByCollectorId = new ConcurrentDictionary<string, CallSession>();
        private readonly ConcurrentDictionary<string, CallSession> collectorsBySessionId = new ConcurrentDictionary<string, CallSession>();
        // Collectors being loaded from a file or the storage, not handed out yet.
        private readonly ConcurrentDictionary<string, CallSession> pendingCollectors = new ConcurrentDictionary<string, CallSession>();
        // Collectors whose data is to be reported, with the range: (collector, from, to).
        private readonly List<Tuple<CallSession, DateTime?, DateTime?>> pendingCollections = new List<Tuple<CallSession, DateTime?, DateTime?>>();
        private readonly AutoResetEvent collectionSignal = new AutoResetEvent(false);
        private readonly List<IBatchTraceCompleteArgs> batchCompleteQueue = new List<IBatchTraceCompleteArgs>();
        private readonly AsyncManualResetEvent batchCompleteSignal = new AsyncManualResetEvent();
        private readonly CancellationTokenSource shutdownToken = new CancellationTokenSource();
        private readonly AutoResetEvent watcherSignal = new AutoResetEvent(false);
        private readonly ConcurrentDictionary<string, ProgressInfo> progressInfos = new ConcurrentDictionary<string, ProgressInfo>();
        private readonly string dataDirectory;

        /// <param name="transport">The remoting server the engine and its collectors are served on; null for none.</param>
        /// <param name="settings">The settings storage.</param>
        /// <param name="sessionStore">The session storage; null while there is none (nothing is stored then).</param>
        /// <param name="dataDirectory">The program's data folder.</param>
        public CloudConnectHost(IServerTransport transport, SettingStorage settings, ISessionManager sessionStore, string dataDirectory)
            : base(transport, nameof(IPingServer), true)
        {
            settingsStore = settings;
            sharedSettings = settings;
            persistenceStore = sessionStore;
            this.dataDirectory = dataDirectory;
            Clock = AppEnvironment.Current();
            timer = new DnsResolver();
            logMessage = Logger.Log;
            licenseStatusSource = () => LicenseProvider?.Invoke()?.EffectiveMode ?? LicenseStatusMode.Unknown;
            configFactory = NetworkScanner.Create<PingClient, ArpTable, ReverseDnsResolver>;
            clientFactory = () => new DeviceDiscovery2(configFactory);
            pendingEvents = new List<PingEvent>();
            lastEvent = new PingEvent(this, true, transport, Messages2.AllTargetsSummaryName(), Guid.NewGuid().ToString());
            errorHandling = new CollectorWatcher(shutdownToken, watcherSignal, RaiseException, GetLicenseStatus, GetAllCollectors);
            pendingTask = RunBatchFlushLoop();
            new Thread(RunCollectionLoop) { IsBackground = true }.Start();
            Task.Run(RunLastSquadAsync).Wait();
        }

        public event CollectorStatusListener CollectionStatusEvent { add => AddCancelRequested(value); remove => RemoveCancelRequested(value); }
        public event SettingsChangedHandler SettingsChangedEvent { add => AddRetryAttempted(value); remove => RemoveRetryAttempted(value); }
        public event PersistenceUpdateHandler SessionPersistenceUpdated { add => AddJoined(value); remove => RemoveJoined(value); }
        public event StoppedHandler SquadListUpdated { add => AddLeft(value); remove => RemoveLeft(value); }
        public event SquadHandler SquadStartedRunning { add => AddStatusUpdated(value); remove => RemoveStatusUpdated(value); }
        public event ResetHandler SummaryListUpdated { add => AddPingReceived(value); remove => RemovePingReceived(value); }
        public event QualityChangedHandler QualityChangedBatchEvent { add => AddDataReceived(value); remove => RemoveDataReceived(value); }
        public event BatchTraceCompleteHandler BatchTraceComplete { add => AddErrorRaised(value); remove => RemoveErrorRaised(value); }
        public event AggregationStateHandler AggregationProcessStateChanged { add => UpdateHandlers(ref probeHandler, value, Delegate.Combine); remove => UpdateHandlers(ref probeHandler, value, Delegate.Remove); }
        public event CompletedHandler MagnetoClientChanged { add => AddPongReceived(value); remove => RemovePongReceived(value); }
        public event MagnetoConnectionChangedHandler MagnetoConnectionChanged { add => AddConnected(value); remove => RemoveConnected(value); }
        public event SentinelConnectionChangedHandler SentinelConnectionChanged { add => AddDisconnected(value); remove => RemoveDisconnected(value); }
        public event MagnetoSentinelStatusHandler MagnetoSentinelOnlineStatusChanged { add => AddReconnected(value); remove => RemoveReconnected(value); }
        public event SentinelOfflineHandler SentinelOfflineNotification { add => AddShutdownRequested(value); remove => RemoveShutdownRequested(value); }
        public event CloudConnectConfigChangeHandler MagHubProtocolConfigured { add => UpdateHandlers(ref nodeDescriptor, value, Delegate.Combine); remove => UpdateHandlers(ref nodeDescriptor, value, Delegate.Remove); }
        public event MagnetoClientConnectionHandler MagnetoClientConnectionChanged { add => AddReset(value); remove => RemoveReset(value); }
        public event SentinelClientChangedHandler SentinelClientConnectionChanged { add => AddLicenseChanged(value); remove => RemoveLicenseChanged(value); }
        public event SentinelDataHandler SentinelLndDeviceDataReceived { add => UpdateHandlers(ref cachedSession, value, Delegate.Combine); remove => UpdateHandlers(ref cachedSession, value, Delegate.Remove); }
        public event MaghubMessageHandler MagHubMessageNeedsDisplayed { add => UpdateHandlers(ref routes, value, Delegate.Combine); remove => UpdateHandlers(ref routes, value, Delegate.Remove); }
        public event CloudConnectStatusHandler CloudConnectEnabled { add => UpdateHandlers(ref channelSetup, value, Delegate.Combine); remove => UpdateHandlers(ref channelSetup, value, Delegate.Remove); }
        public event AgentEnablementHandler AgentEnablementChanged { add => UpdateHandlers(ref pendingItem, value, Delegate.Combine); remove => UpdateHandlers(ref pendingItem, value, Delegate.Remove); }
        public event SessionRefusedHandler SessionRefusedEvent { add => UpdateHandlers(ref backoff, value, Delegate.Combine); remove => UpdateHandlers(ref backoff, value, Delegate.Remove); }
        public event DataInfoHandler VersionUpdateEvent { add => AddStatusChanged(value); remove => RemoveStatusChanged(value); }
        public event CloudConnectConfigUpdateHandler CloudConnectConfigChangedEvent { add => UpdateHandlers(ref metrics, value, Delegate.Combine); remove => UpdateHandlers(ref metrics, value, Delegate.Remove); }
        public event TraceDataHandler CloudConnectDeactivated { add => AddSessionOpened(value); remove => RemoveSessionOpened(value); }
        public event DataDetailHandler SendSupportTicketEvent { add => UpdateHandlers(ref supportTicketSent, value, Delegate.Combine); remove => UpdateHandlers(ref supportTicketSent, value, Delegate.Remove); }
        public event SidekickCommandHandler SidekickCommandCompletedEvent { add => AddSessionClosed(value); remove => RemoveSessionClosed(value); }
        public event CloudConnectAccountHandler CloudConnectAccountUpdated { add => UpdateHandlers(ref logRules, value, Delegate.Combine); remove => UpdateHandlers(ref logRules, value, Delegate.Remove); }
        public event ClientAlertActionHandler2 ClientAlertActionFired { add => UpdateHandlers(ref alertActionRaised, value, Delegate.Combine); remove => UpdateHandlers(ref alertActionRaised, value, Delegate.Remove); }
        public event ClientAlertActionHandler ClientAlertActionTested { add => UpdateHandlers(ref alertActionHandled, value, Delegate.Combine); remove => UpdateHandlers(ref alertActionHandled, value, Delegate.Remove); }

        public static SettingStorage SettingsStore()
        {
            return sharedSettings;
        }

        private SettingStorage ApplicationSettings()
        {
            return settingsStore;
        }

        private void RaiseException(Exception ex)
        {
            logMessage?.Invoke(ex.ToString());
            timeoutHandlers?.Invoke(ex);
        }

        private void OnBatchFlushError(Exception ex)
        {
            RaiseException(ex);
        }

        // Logs an exception on its way out of a method; the exception goes on.
        private bool TraceException(Exception ex)
        {
            logMessage?.Invoke(ex.ToString());
            return false;
        }

        private CallSession FindCollector(string collectorID)
        {
            if (collectorID == null)
                return null;
            return collectorsByCollectorId.TryGetValue(collectorID, out CallSession collector) ? collector : null;
        }

        private CallSession FindSessionById(string sessionID)
        {
            if (sessionID == null)
                return null;
            return collectorsBySessionId.TryGetValue(sessionID, out CallSession collector) ? collector : null;
        }

        /// <summary>
        /// The collector by its id; an error when there is none.
        /// </summary>
        private CallSession GetSession(string collectorID)
        {
            return FindCollector(collectorID) ?? throw new InvalidOperationException(Messages2.CollectorNotFoundPrefix() + collectorID + Messages2.CollectorNotFoundSuffix());
        }

        /// <summary>
        /// Serves the collector and follows it: its status goes out as the collection status, its traces as batches, and it
        /// joins the all-targets summary.
        /// </summary>
        private void AddPingSession(CallSession collector)
        {
            collectorsByCollectorId[collector.CollectorID] = collector;
            collectorsBySessionId[collector.SessionID] = collector;
            collector.StatusChanged += args =>
            {
                cancelHandlers?.Invoke(args);
                // a collector closed by its own Close leaves the engine as one CloseCollector closes (not while the engine is disposed)
                if (args.NewStatus == CollectorStatus.Closed && !shutdownToken.IsCancellationRequested)
                    OnCollectorClosed(collector);
            };
            // the running squad keeps the collector's state, configuration and interval as they change
            collector.StatusChanged += args => SaveSquadSession(collector);
            collector.ConfigurationChanged += args => SaveSquadSession(collector);
            collector.TraceIntervalChanged += args => SaveSquadSession(collector);
            collector.ConfigurationChanged += args => retryHandlers?.Invoke(new SettingsChangedEventArgs { CollectorID = args.CollectorID, ConfigID = args.ConfigurationID });
            collector.PersistenceModeChanged += args =>
            {
                if (args.NewMode == SessionPersistenceMode.PersistLocally)
                    joinHandlers?.Invoke(new SessionPersistenceUpdateArgs { UpdateType = SessionPersistenceUpdateType.NewSessionPersisted, SessionID = collector.SessionID });
            };
            collector.TraceCompleteEvent += args =>
            {
                lock (batchCompleteQueue)
                    batchCompleteQueue.Add(new BatchTraceCompleteArgs { CollectorID = args.CollectorId, TraceDate = args.TraceDate });
                batchCompleteSignal.Set();
                lock (pendingCollections)
                    pendingCollections.Add(Tuple.Create(collector, (DateTime?)null, (DateTime?)null));
                collectionSignal.Set();
            };
            if (collector.TargetHost != null)
                lastEvent.AddTarget(collector, collector.TargetHost, 0);
            else
                collector.TargetHostChanged += args => lastEvent.AddTarget(collector, collector.TargetHost, 0);
            eventHandlers?.Invoke(collector);
        }

        // The stored session of the collector, when it is asked for.
        private Func<ISessionSnapshot> CreateCollectorSnapshotFunc(CallSession collector)
        {
            return () => persistenceStore?.GetSnapshot(collector.SessionID);
        }

        public override void Dispose()
        {
            shutdownToken.Cancel();
            watcherSignal.Set();
            foreach (CallSession collector in GetAllCollectors())
                collector.Close(true);
            PrimaryChannel?.Release();
            base.Dispose();
        }
    }
}
