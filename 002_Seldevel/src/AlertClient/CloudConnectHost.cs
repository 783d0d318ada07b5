/*
 * Holds a host service's connection state, ping settings, license callbacks and a large set of
 * multicast delegate fields, with public add/remove method pairs that subscribe or unsubscribe
 * handlers on those fields. Every add/remove call goes through UpdateHandlers, a lock-free
 * compare-and-swap loop, so subscriptions changed at the same moment from several threads are not
 * lost. The ping URL and interval have private setters, so only this class can change them. The
 * Is… checks only test whether a reference is non-null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Remoting;

using Annotations;
using App.Metrics;
using Archive;
using Caching;
using DeviceDiscovery;
using IcmpSockets;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace AlertClient
{
    public partial class CloudConnectHost : RemotableService, IPingServer, IPingServerSettings, IDisposable
    {
        /// <summary>
        /// MaxBatchSize and DefaultBatchSize are both 1000, so a batch of the default size already
        /// sits at the upper limit; RequestTimeoutMs is 30 seconds.
        /// </summary>
        public const int MaxBatchSize = 1000;
        public const int DefaultBatchSize = 1000;
        public const int MaxQueueBytes = 500000;
        public const int RequestTimeoutMs = 30000;
        private string pingAddress;
        private TimeSpan pingPeriod;
        private readonly ISessionManager persistenceStore;
        private MagHubService hubService;
        /// <summary>
        /// Public, writable delegate that takes a sequence of strings and returns a Task; callers
        /// can replace it at any time, and it may be null.
        /// </summary>
        public Func<IEnumerable<string>, Task> BatchSender;
        private HubConfiguration hubConfig;
        private List<PingEvent> pendingEvents;
        private PingEvent lastEvent;
        private ISquad currentSquad;
        private ISquad squadCache;
        public SessionLock PrimaryChannel;
        public SessionLock SecondaryChannel;
        /// <summary>
        /// Readonly, so it is set only by an initializer or constructor and cannot be replaced
        /// afterwards.
        /// </summary>
        public readonly AppEnvironment Clock;
        private Func<ILicense> licenseSource;
        /// <summary>
        /// Each field from here holds a multicast delegate chain that is null while it has no
        /// subscribers; field names do not always match their delegate types, so use the add/remove
        /// pair that writes to a field to identify it.
        /// </summary>
        private DataInfoHandler statusChangedHandlers;
        private TraceDataHandler sessionOpenedHandlers;
        private SidekickCommandHandler sessionClosedHandlers;
        private TraceEventHandler heartbeatHandlers;
        private TraceEventNotifier messageHandlers;
        private BatchTraceCompleteHandler errorHandlers;
        private QualityChangedHandler dataHandlers;
        private NextTraceStartedHandler progressHandlers;
        private CollectorStatusListener cancelHandlers;
        private SettingsChangedHandler retryHandlers;
        private ErrorHandler timeoutHandlers;
        private Action<Exception> connectionError;
        private Action<CallSession> eventHandlers;
        private PersistenceUpdateHandler joinHandlers;
        private StoppedHandler leaveHandlers;
        private SquadHandler statusHandlers;
        private ResetHandler pingHandlers;
        private CompletedHandler pongHandlers;
        private MagnetoConnectionChangedHandler connectHandlers;
        private SentinelConnectionChangedHandler disconnectHandlers;
        private MagnetoSentinelStatusHandler reconnectHandlers;
        private MagnetoClientConnectionHandler clientConnectionChanged;
        private SentinelClientChangedHandler licenseHandlers;
        private SentinelOfflineHandler shutdownHandlers;
        /// <summary>
        /// Unlike the fields above, the fields from here to alertActionHandled have no add/remove
        /// pair among the members shown.
        /// </summary>
        private SentinelDataHandler cachedSession;
        private CloudConnectConfigChangeHandler nodeDescriptor;
        private MaghubMessageHandler routes;
        private CloudConnectStatusHandler channelSetup;
        private AgentEnablementHandler pendingItem;
        private SessionRefusedHandler backoff;
        private CloudConnectConfigUpdateHandler metrics;
        private DataDetailHandler supportTicketSent;
        private CloudConnectAccountHandler logRules;
        private ClientAlertActionHandler2 alertActionRaised;
        private ClientAlertActionHandler alertActionHandled;
        /// <summary>
        /// Static, so every instance of the class shares this one value.
        /// </summary>
        private static SettingStorage sharedSettings;
        private IDnsResolver timer;
        private ExceptionBundleHandler commands;
        private Task pendingTask;
        private readonly SettingStorage settingsStore;
        private readonly CollectorWatcher errorHandling;
        private Func<NetworkScanner> configFactory;
        private Func<DeviceDiscovery2> clientFactory;
        private DeviceDiscovery2 activeClient;
        private Action<string> logMessage;
        private AggregationStateHandler probeHandler;
        public NullableLongProvider activeSession;
        public ActionHandler diagnostics;
        private Func<LicenseStatusMode> licenseStatusSource;

        /// <summary>
        /// Read-only to outside callers; the private setter is the only way to change pingAddress
        /// through this property.
        /// </summary>
        public string PingUrl
        {
            get { return pingAddress; }
            private set { pingAddress = value; }
        }

        public TimeSpan PingInterval
        {
            get { return pingPeriod; }
            private set { pingPeriod = value; }
        }

        /// <summary>
        /// May return null; IsHubConnected tests exactly this reference.
        /// </summary>
        public MagHubService Hub
        {
            get { return hubService; }
        }

        /// <summary>
        /// True whenever hubService is non-null, which does not by itself show that a live
        /// connection exists.
        /// </summary>
        public bool IsHubConnected()
        {
            return hubService != null;
        }
        /// <summary>
        /// persistenceStore is readonly, so once construction finishes this result never changes
        /// for the instance.
        /// </summary>
        public bool IsPersistenceInitialized()
        {
            return persistenceStore != null;
        }

        public HubConfiguration Configuration
        {
            get { return hubConfig; }
        }

        /// <summary>
        /// Public getter and setter with no null check, so a caller reading it must handle a null
        /// delegate.
        /// </summary>
        public Func<LicenseStatusMode> LicenseStatus
        {
            get { return licenseStatusSource; }
            set { licenseStatusSource = value; }
        }

        public Func<ILicense> LicenseProvider
        {
            get { return licenseSource; }
            set { licenseSource = value; }
        }

        /// <summary>
        /// Lock-free update of a delegate field: read a snapshot, build the new chain from it, then
        /// publish the chain only if the field still holds that snapshot. For example, two threads
        /// add A and B to an empty field and both read null. The first swap stores A. The second
        /// swap fails because the field now holds A, so that thread loops, builds A+B and stores
        /// it.
        /// </summary>
        private static void UpdateHandlers<T>(ref T handlers, T value, Func<Delegate, Delegate, Delegate> operation) where T : class
        {
            T current = handlers;
            T previous;
            do
            {
                previous = current;
                // Delegates are immutable, so Combine or Remove returns a new chain and the
                // snapshot other threads may be invoking is never changed; Combine with a null
                // side returns the other side, and Remove of the last handler returns null.
                T updated = operation(previous as Delegate, value as Delegate) as T;
                // CompareExchange writes updated only if handlers still equals previous, and it
                // returns whatever value the field held; a mismatch means another thread got there
                // first, and the loop retries with that newer chain.
                current = Interlocked.CompareExchange(ref handlers, updated, previous);
            }
            while (current != previous);
        }

        /// <summary>
        /// Adding the same handler twice puts it in the chain twice, so it runs twice per
        /// invocation.
        /// </summary>
        public void AddStatusChanged(DataInfoHandler handler)
        {
            UpdateHandlers(ref statusChangedHandlers, handler, Delegate.Combine);
        }
        /// <summary>
        /// Delegate.Remove takes out the last matching occurrence only, and a handler that is not
        /// subscribed leaves the chain unchanged.
        /// </summary>
        public void RemoveStatusChanged(DataInfoHandler handler)
        {
            UpdateHandlers(ref statusChangedHandlers, handler, Delegate.Remove);
        }

        public void AddSessionOpened(TraceDataHandler handler)
        {
            UpdateHandlers(ref sessionOpenedHandlers, handler, Delegate.Combine);
        }
        public void RemoveSessionOpened(TraceDataHandler handler)
        {
            UpdateHandlers(ref sessionOpenedHandlers, handler, Delegate.Remove);
        }

        public void AddSessionClosed(SidekickCommandHandler handler)
        {
            UpdateHandlers(ref sessionClosedHandlers, handler, Delegate.Combine);
        }
        public void RemoveSessionClosed(SidekickCommandHandler handler)
        {
            UpdateHandlers(ref sessionClosedHandlers, handler, Delegate.Remove);
        }

        public void AddHeartbeat(TraceEventHandler handler)
        {
            UpdateHandlers(ref heartbeatHandlers, handler, Delegate.Combine);
        }
        public void RemoveHeartbeat(TraceEventHandler handler)
        {
            UpdateHandlers(ref heartbeatHandlers, handler, Delegate.Remove);
        }

        public void AddMessageReceived(TraceEventNotifier handler)
        {
            UpdateHandlers(ref messageHandlers, handler, Delegate.Combine);
        }
        public void RemoveMessageReceived(TraceEventNotifier handler)
        {
            UpdateHandlers(ref messageHandlers, handler, Delegate.Remove);
        }

        /// <summary>
        /// The handler is stored in errorHandlers, whose type is BatchTraceCompleteHandler despite
        /// the method's name.
        /// </summary>
        public void AddErrorRaised(BatchTraceCompleteHandler handler)
        {
            UpdateHandlers(ref errorHandlers, handler, Delegate.Combine);
        }
        public void RemoveErrorRaised(BatchTraceCompleteHandler handler)
        {
            UpdateHandlers(ref errorHandlers, handler, Delegate.Remove);
        }

        public void AddDataReceived(QualityChangedHandler handler)
        {
            UpdateHandlers(ref dataHandlers, handler, Delegate.Combine);
        }
        public void RemoveDataReceived(QualityChangedHandler handler)
        {
            UpdateHandlers(ref dataHandlers, handler, Delegate.Remove);
        }

        public void AddProgress(NextTraceStartedHandler handler)
        {
            UpdateHandlers(ref progressHandlers, handler, Delegate.Combine);
        }
        public void RemoveProgress(NextTraceStartedHandler handler)
        {
            UpdateHandlers(ref progressHandlers, handler, Delegate.Remove);
        }

        public void AddCancelRequested(CollectorStatusListener handler)
        {
            UpdateHandlers(ref cancelHandlers, handler, Delegate.Combine);
        }
        public void RemoveCancelRequested(CollectorStatusListener handler)
        {
            UpdateHandlers(ref cancelHandlers, handler, Delegate.Remove);
        }

        public void AddRetryAttempted(SettingsChangedHandler handler)
        {
            UpdateHandlers(ref retryHandlers, handler, Delegate.Combine);
        }
        public void RemoveRetryAttempted(SettingsChangedHandler handler)
        {
            UpdateHandlers(ref retryHandlers, handler, Delegate.Remove);
        }

        /// <summary>
        /// Writes to timeoutHandlers, which holds ErrorHandler delegates.
        /// </summary>
        public void AddTimedOut(ErrorHandler handler)
        {
            UpdateHandlers(ref timeoutHandlers, handler, Delegate.Combine);
        }
        public void RemoveTimedOut(ErrorHandler handler)
        {
            UpdateHandlers(ref timeoutHandlers, handler, Delegate.Remove);
        }

        /// <summary>
        /// One of two AddEventRaised overloads; the delegate type passed picks the field, so an
        /// Action&lt;Exception&gt; goes into connectionError.
        /// </summary>
        public void AddEventRaised(Action<Exception> handler)
        {
            UpdateHandlers(ref connectionError, handler, Delegate.Combine);
        }
        public void RemoveEventRaised(Action<Exception> handler)
        {
            UpdateHandlers(ref connectionError, handler, Delegate.Remove);
        }

        /// <summary>
        /// An Action&lt;CallSession&gt; passed here goes into eventHandlers, a chain kept separate
        /// from connectionError.
        /// </summary>
        public void AddEventRaised(Action<CallSession> handler)
        {
            UpdateHandlers(ref eventHandlers, handler, Delegate.Combine);
        }
        public void RemoveEventRaised(Action<CallSession> handler)
        {
            UpdateHandlers(ref eventHandlers, handler, Delegate.Remove);
        }

        public void AddJoined(PersistenceUpdateHandler handler)
        {
            UpdateHandlers(ref joinHandlers, handler, Delegate.Combine);
        }
        public void RemoveJoined(PersistenceUpdateHandler handler)
        {
            UpdateHandlers(ref joinHandlers, handler, Delegate.Remove);
        }

        public void AddLeft(StoppedHandler handler)
        {
            UpdateHandlers(ref leaveHandlers, handler, Delegate.Combine);
        }
        public void RemoveLeft(StoppedHandler handler)
        {
            UpdateHandlers(ref leaveHandlers, handler, Delegate.Remove);
        }

        /// <summary>
        /// Writes to statusHandlers, which is typed SquadHandler.
        /// </summary>
        public void AddStatusUpdated(SquadHandler handler)
        {
            UpdateHandlers(ref statusHandlers, handler, Delegate.Combine);
        }
        public void RemoveStatusUpdated(SquadHandler handler)
        {
            UpdateHandlers(ref statusHandlers, handler, Delegate.Remove);
        }

        /// <summary>
        /// PingReceived subscriptions are stored in pingHandlers, typed ResetHandler.
        /// </summary>
        public void AddPingReceived(ResetHandler handler)
        {
            UpdateHandlers(ref pingHandlers, handler, Delegate.Combine);
        }
        public void RemovePingReceived(ResetHandler handler)
        {
            UpdateHandlers(ref pingHandlers, handler, Delegate.Remove);
        }

        public void AddPongReceived(CompletedHandler handler)
        {
            UpdateHandlers(ref pongHandlers, handler, Delegate.Combine);
        }
        public void RemovePongReceived(CompletedHandler handler)
        {
            UpdateHandlers(ref pongHandlers, handler, Delegate.Remove);
        }

        /// <summary>
        /// Connected, Disconnected and Reconnected each use their own field and delegate type, so a
        /// handler removed from one pair stays in the others.
        /// </summary>
        public void AddConnected(MagnetoConnectionChangedHandler handler)
        {
            UpdateHandlers(ref connectHandlers, handler, Delegate.Combine);
        }
        public void RemoveConnected(MagnetoConnectionChangedHandler handler)
        {
            UpdateHandlers(ref connectHandlers, handler, Delegate.Remove);
        }

        public void AddDisconnected(SentinelConnectionChangedHandler handler)
        {
            UpdateHandlers(ref disconnectHandlers, handler, Delegate.Combine);
        }
        public void RemoveDisconnected(SentinelConnectionChangedHandler handler)
        {
            UpdateHandlers(ref disconnectHandlers, handler, Delegate.Remove);
        }

        public void AddReconnected(MagnetoSentinelStatusHandler handler)
        {
            UpdateHandlers(ref reconnectHandlers, handler, Delegate.Combine);
        }
        public void RemoveReconnected(MagnetoSentinelStatusHandler handler)
        {
            UpdateHandlers(ref reconnectHandlers, handler, Delegate.Remove);
        }

        /// <summary>
        /// Reset subscriptions go into clientConnectionChanged, typed
        /// MagnetoClientConnectionHandler.
        /// </summary>
        public void AddReset(MagnetoClientConnectionHandler handler)
        {
            UpdateHandlers(ref clientConnectionChanged, handler, Delegate.Combine);
        }
        public void RemoveReset(MagnetoClientConnectionHandler handler)
        {
            UpdateHandlers(ref clientConnectionChanged, handler, Delegate.Remove);
        }

        /// <summary>
        /// Stored in licenseHandlers, typed SentinelClientChangedHandler; this is separate from the
        /// LicenseProvider and LicenseStatus callbacks.
        /// </summary>
        public void AddLicenseChanged(SentinelClientChangedHandler handler)
        {
            UpdateHandlers(ref licenseHandlers, handler, Delegate.Combine);
        }
        public void RemoveLicenseChanged(SentinelClientChangedHandler handler)
        {
            UpdateHandlers(ref licenseHandlers, handler, Delegate.Remove);
        }

        /// <summary>
        /// Writes to shutdownHandlers, typed SentinelOfflineHandler; the remove method below must
        /// be given the same delegate instance, or an equal one, to unsubscribe it.
        /// </summary>
        public void AddShutdownRequested(SentinelOfflineHandler handler)
        {
            UpdateHandlers(ref shutdownHandlers, handler, Delegate.Combine);
        }
        public void RemoveShutdownRequested(SentinelOfflineHandler handler)
        {
            UpdateHandlers(ref shutdownHandlers, handler, Delegate.Remove);
        }
    }
}
