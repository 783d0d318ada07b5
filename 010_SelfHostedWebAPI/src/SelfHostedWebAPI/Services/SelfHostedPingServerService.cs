/*
 * Adapts a ping server connection for a self-hosted web API. It forwards server, summary and
 * collector events to the event broadcasting service, and builds per-request collector and summary
 * view sessions whose graph covers five minutes. It also renders trace screenshots and share
 * links, and passes most other calls straight to the ping server, the connection or the setting
 * storage. The constructor stores its dependencies and then runs SetupServerConnection, which
 * prepares column definitions and wires the event handlers that later broadcasts depend on. Shared
 * state is a collector-to-session cache guarded by an async lock and a dictionary of subscribed
 * summaries guarded by a monitor lock.
 */
using AddressChecks;
using ErrorReporting;
using Hosting;
using Strings;
using Targets;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Nito.AsyncEx;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.ViewModel;
using ExpandoObject = System.Dynamic.ExpandoObject;
using NGraphics;
using ScreenService;
using Size = NGraphics.Size;
using Annotations;
using Seldevel.Alerts.Actions;

namespace SelfHostedWebAPI.Services
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SelfHostedPingServerService
    {
        /// <summary>
        /// Clone of the connection's target column definitions with every width scaled by 1.4,
        /// built in SetupServerConnection and handed out or cloned again for each collector
        /// session.
        /// </summary>
        private ColumnDefList TargetColDefs { get; set; }

        /// <summary>
        /// Clone of the connection's summary column definitions with the same 1.4 width scaling,
        /// cloned again for each LocalContext built in GetSummary.
        /// </summary>
        private ColumnDefList SummaryColDefs { get; set; }

        /// <summary>
        /// Cache from collector ID to session ID, filled lazily by GetSessionIDFromCollectorID;
        /// nothing in this class removes entries.
        /// </summary>
        private Dictionary<string, string> _collectorToSessionMap = new Dictionary<string, string>();
        /// <summary>
        /// An AsyncLock rather than a C# lock statement, because the cache lookup awaits a server
        /// call while holding it, and a monitor lock cannot be held across an await.
        /// </summary>
        private AsyncLock _collectorToSessionMapLock = new AsyncLock();

        /// <summary>
        /// Reads through Connection on every access, so it always reflects whichever connection was
        /// assigned in the constructor.
        /// </summary>
        private IPingServer PingServer { get => Connection.PingServer; }
        private ServerConnection Connection { get; set; }
        public SettingStorage SettingStorage { get; set; }

        /// <summary>
        /// Returns the cached session ID when present; otherwise it asks the server for the
        /// collector, stores its SessionID and returns it. Holding the lock across the whole lookup
        /// means two concurrent callers for the same new ID do not both query the server. An
        /// unknown collector throws and leaves the cache unchanged, so a later call will query the
        /// server again.
        /// </summary>
        public async Task<string> GetSessionIDFromCollectorID(string CollectorID)
        {
            using (await _collectorToSessionMapLock.LockAsync())
            {
                if (_collectorToSessionMap.TryGetValue(CollectorID, out string sessionID))
                {
                    return sessionID;
                }

                var collector = await PingServer.GetCollectorByIDAsync(CollectorID);
                if (collector == null)
                {
                    //server tree may not have this collector
                    throw new Exception(StringDecoder.GetString087() + CollectorID + StringDecoder.GetString091());
                }
                _collectorToSessionMap[CollectorID] = collector.SessionID;
                return collector.SessionID;
            }
        }

        private bool _useLocalPingEngine = true;

        public bool UseLocalPingEngine
        {
            get { return _useLocalPingEngine; }
            set { _useLocalPingEngine = value; }
        }

        private readonly IExceptionHandlerService _exHandler;

        public void OnThreadException(Exception ex)
        {
            _exHandler.HandleException(ex);
        }

        /// <summary>
        /// The canvas creator holder is optional and defaults to null; only
        /// GetTraceScreenshotStream needs it. SetupServerConnection runs last, so every field it
        /// reads is already assigned.
        /// </summary>
        public SelfHostedPingServerService(
            ServerConnection serverConnection,
            SettingStorage settingStorage,
            IExceptionHandlerService exHandler,
            SelfHostedEventBroadcastingService eventBroadcastingService,
            CanvasCreatorHolder nGraphicsService = null)
        {
            _nGraphicsService = nGraphicsService;
            _exHandler = exHandler;
            _eventBroadcastingService = eventBroadcastingService;
            Connection = serverConnection;
            SettingStorage = settingStorage;

            SetupServerConnection();
        }

        /// <summary>
        /// Prepares the service for use. It clones both column lists so the width change stays
        /// local to this service; for example, a width of 100 becomes 140. It then subscribes to
        /// server-wide events and syncs the per-summary subscriptions. Finally it registers comment
        /// and trace-hop handlers on every collector already running, since those collectors will
        /// not raise a new status event to trigger registration.
        /// </summary>
        public void SetupServerConnection()
        {
            //
            // Read all the column definitions
            //
            TargetColDefs = (ColumnDefList)Connection.TargetColumnDefs.Clone();
            // Scaling the clone, not the connection's list, leaves the shared definitions at their
            // original widths.
            foreach (var def in TargetColDefs)
                def.Width *= 1.4f;

            // Clone because we don't want the shared configuration's column definitions modified, since this column width is only for one user
            // in this particular shared configuration.
            SummaryColDefs = (ColumnDefList)Connection.SummaryColumnDefs.Clone();

            foreach (var def in SummaryColDefs)
                def.Width *= 1.4f;
            Connection.PingServer.CloudConnectAccountUpdated += CloudConnectAccountUpdated;
            Connection.PingServer.SettingsChangedEvent += SettingsChangedEventHandler;
            Connection.PingServer.SummaryListUpdated += SummaryListChanged;

            // Collectors that start after setup are picked up through this status event rather
            // than through the running-collector loop below.
            Connection.PingServer.CollectionStatusEvent += PingServerOnCollectionStatusEvent;

            // Subscribes to every summary that exists now, so its change, rename and trace-hop
            // events reach the broadcaster.
            updateSummaryEvents();

            var collectorIDs = Connection.PingServer.GetRunningCollectorsIDs();
            foreach (var collectorId in collectorIDs)
            {
                RegisterCollectorEvents(collectorId);
            }
        }

        /// <summary>
        /// Closed and uninitialized collectors are skipped. Any other status re-registers the
        /// collector's handlers, which is harmless because RegisterCollectorEvents removes them
        /// before adding them.
        /// </summary>
        private void PingServerOnCollectionStatusEvent(ICollectorStatusEventArgs args)
        {
            if (args.NewStatus == CollectorStatus.Closed || args.NewStatus == CollectorStatus.Uninitialized)
                return;

            RegisterCollectorEvents(args.CollectorID);
        }

        /// <summary>
        /// Removing each handler before adding it keeps exactly one subscription per handler, even
        /// though status events can fire several times for the same collector. Removing a handler
        /// that was never added does nothing.
        /// </summary>
        private void RegisterCollectorEvents(string collectorId)
        {
            var collector = this.GetCollectorByID(collectorId);
            collector.CommentsChanged -= CollectorOnCommentsChanged;
            collector.TraceHopEvent -= CollectorTraceHopEventHandler;
            collector.CommentsChanged += CollectorOnCommentsChanged;
            collector.TraceHopEvent += CollectorTraceHopEventHandler;
        }

        private void SummaryListChanged()
        {
            _eventBroadcastingService.SummaryListChanged();
        }

        private void SettingsChangedEventHandler(ISettingsChangedEventArgs args)
        {
            _eventBroadcastingService.SettingsChanged();
        }

        private void CloudConnectAccountUpdated(ICloudConnectAccountUpdatedDelegateArgs args)
        {
            _eventBroadcastingService.CloudConnectAccountUpdated();
        }

        private readonly SelfHostedEventBroadcastingService _eventBroadcastingService;
        private readonly CanvasCreatorHolder _nGraphicsService;

        /// <summary>
        /// Maps each summary's unique ID to the summary instance whose events are currently
        /// subscribed. The instance is kept so that the handlers can be detached later, after the
        /// server no longer lists the summary.
        /// </summary>
        private readonly Dictionary<string, ISummary> summaryEventSubscribed = new Dictionary<string, ISummary>();

        /// <summary>
        /// Brings the summary subscriptions in line with the server's current list and returns that
        /// list. Summaries new to the dictionary get the three handlers attached; entries whose ID
        /// no longer appears in the list get them detached and are removed. CreateNewSummary calls
        /// this so that a summary it just created starts broadcasting at once.
        /// </summary>
        public List<ISummaryDetails> updateSummaryEvents()
        {
            List<ISummaryDetails> serverSummaries;
            serverSummaries = new List<ISummaryDetails>(PingServer.GetAllSummaryDetails());

            // The dictionary is locked because this method runs both from setup and from API calls
            // such as CreateNewSummary, which may overlap.
            lock (summaryEventSubscribed)
            {
                // add new ones
                foreach (ISummaryDetails ss in serverSummaries.Where(ss => !summaryEventSubscribed.ContainsKey(ss.UniqueID)))
                {
                    var sm = PingServer.FindSummaryByUniqueID(ss.UniqueID);
                    sm.SummaryChanged += SvmOnSummaryChanged;
                    sm.SummaryRenamed += SvmOnSummaryRenamed;
                    sm.TraceHopEvent += SvmOnTraceHopEvent;
                    summaryEventSubscribed[ss.UniqueID] = sm;
                }

                // check for summaries that have been deleted since
                foreach (var ls in summaryEventSubscribed.Where(ls => !serverSummaries.Exists(ss => ss.UniqueID == ls.Key)).ToList())
                {
                    ls.Value.SummaryChanged -= SvmOnSummaryChanged;
                    ls.Value.SummaryRenamed -= SvmOnSummaryRenamed;
                    ls.Value.TraceHopEvent -= SvmOnTraceHopEvent;
                    summaryEventSubscribed.Remove(ls.Key);
                }
            }

            return serverSummaries;
        }

        /// <summary>
        /// Broadcasts a list change and then a change for this summary. The summary's unique ID is
        /// wrapped as a collector-kind ParsedSummaryIds and serialized before it is sent.
        /// </summary>
        private void SvmOnSummaryChanged(ISummaryChangedEventArgs args)
        {
            _eventBroadcastingService.SummaryListChanged();
            _eventBroadcastingService.SummaryChanged(new ParsedSummaryIds(args.Summary.UniqueID, IdKind.Collector).Serialize());
        }

        /// <summary>
        /// The handler is async void because it awaits the session lookup inside an event callback.
        /// Any exception, for example from an unknown collector ID, is caught and dropped, so that
        /// trace hop is simply not broadcast.
        /// </summary>
        private async void SvmOnTraceHopEvent(string summaryId, ITraceEventArgs args)
        {
            try
            {
                ParsedSummaryIds summaryIds = new ParsedSummaryIds(summaryId, IdKind.Collector);
                // Resolves the collector ID to its session ID through the cache and pairs it with
                // the host ID from the event.
                ParsedSessionId lsCollectorId = new ParsedSessionId(await GetSessionIDFromCollectorID(args.CollectorId), args.HostID);
                
                _eventBroadcastingService.Summary_TraceHopEvent(summaryIds.Serialize(), lsCollectorId.Serialize(), args.TraceDate);
            }
            catch (Exception) { }

        }

        /// <summary>
        /// The web ID is split on underscores with empty pieces removed, and when there is more
        /// than one piece only the first is kept. For example, "S1_3" becomes "S1", while "S1"
        /// stays as it is. That value goes to GetCollectorIDBySessionID, and the result of that
        /// call goes to GetCollectorByID.
        /// </summary>
        public Task<CollectorSession> GetVMforCollector(string webID)
        {
            string[] webids = webID.Split(new[] { @"_" }, StringSplitOptions.RemoveEmptyEntries);
            if (webids.Length > 1)
                webID = webids[0];
            string collectorID = null;
            if (!string.IsNullOrEmpty(webID))
            {
                collectorID = webID;
            }

            CollectorSession vm;
            var sessionID = PingServer.GetCollectorIDBySessionID(collectorID);
            var collector = PingServer.GetCollectorByID(sessionID);
            // The scheduling delegate ignores the delay and runs each action at once, on the
            // calling thread. The column definitions are cloned so that this session cannot alter
            // the shared list.
            vm = new CollectorSession(PingServer, Connection.LicenseService, GetCurrentDisplaySettings(collector?.GetConfigurationID()), GeneralSettings.GetDefaults(), TargetColDefs.Clone(), (action, delay) => { action(); });
            vm.AddErrorHandler(OnThreadException);
            // When no collector is found, the session is returned without any collector attached
            // and its timer is left as constructed.
            if (collector != null)
            {
                vm.AttachCollector(collector, false);
                // reset graph
                var focusPeriod = TimeSpan.FromMinutes(5);
                vm.Timer.Tolerance = focusPeriod;
                vm.Timer.Span = focusPeriod;
                vm.Timer.ResolvedSpan = focusPeriod;
                vm.Timer.AnchorTime = collector.GetDataTemporals().End;
                vm.Timer.EndTime = vm.Timer.AnchorTime;
                vm.Timer.IsActive = true;
            }

            return vm == null ? throw new Exception(@"Can not find collector trace for ID: " + webID) : Task.FromResult(vm);
        }

        /// <summary>
        /// With no underscore part, for example "S1", the session's general settings serve as the
        /// host. With a part after the underscore, for example "S1_3", int.Parse("3") selects host
        /// 3. A non-numeric second part throws FormatException, and a missing host throws with the
        /// web ID in the message.
        /// </summary>
        public IHost GetHost(CollectorSession tgm, string webID)
        {
            var hostIds = webID.Split(new[] { @"_" }, StringSplitOptions.RemoveEmptyEntries);
            IHost h;
            if (hostIds.Length == 1)
            {
                h = tgm.GetGeneralSettings();
            }
            else
            {
                var ldx = int.Parse(hostIds[1]);
                h = tgm.GetHostById(ldx);
            }

            return h == null ? throw new Exception(webID + @" can not find a valid host") : h;
        }


        // This can return a summary or a target
        public async Task<LocalContext> GetSummary(string summaryID)
        {
            var webid = summaryID.Substring(4);
            if (!string.IsNullOrEmpty(webid))
            {
                webid = IdCodec.FromBase32(webid);
            }

            // The all-targets summary is checked first, so its ID resolves without a search. Every
            // other ID is looked up among the server's summaries.
            ISummary sm = PingServer.GetAllTargetsSummary();
            if (sm.UniqueID == webid)
            {
                // The last argument is true only when the license is not in free mode. The trace
                // has to be loaded before the timer's end time is copied from its anchor time.
                var targetVM = new LocalContext(PingServer, sm, GetCurrentDisplaySettings(sm.ConfigurationID), SettingStorage.GetClientSettings().General, SummaryColDefs.Clone(), !Connection.License.IsFreeMode());
                await targetVM.LoadTrace();
                targetVM.AddErrorHandler(ex => OnThreadException(ex));
                targetVM.Timer.IsActive = true;
                targetVM.Timer.EndTime = targetVM.Timer.AnchorTime;
                targetVM.Timer.Tolerance = TimeSpan.FromMinutes(5);
                targetVM.Timer.Span = TimeSpan.FromMinutes(5);
                targetVM.Timer.ResolvedSpan = TimeSpan.FromMinutes(5);
                return targetVM;
            }

            else
            {
                ISummary sm1 = PingServer.FindSummaryByUniqueID(webid);
                if (sm1 != null)
                {

                    var targetVM = new LocalContext(PingServer, sm1, GetCurrentDisplaySettings(sm1.ConfigurationID), SettingStorage.GetClientSettings().General, SummaryColDefs.Clone(), !Connection.License.IsFreeMode());
                    await targetVM.LoadTrace();
                    targetVM.AddErrorHandler(OnThreadException);
                    targetVM.Timer.IsActive = true;
                    targetVM.Timer.EndTime = targetVM.Timer.AnchorTime;
                    targetVM.Timer.Tolerance = TimeSpan.FromMinutes(5);
                    targetVM.Timer.Span = TimeSpan.FromMinutes(5);
                    targetVM.Timer.ResolvedSpan = TimeSpan.FromMinutes(5);
                    return targetVM;
                }
                // Reports the ID exactly as received, before the prefix was stripped and the rest
                // decoded.
                throw new TargetNotFoundException(@$"Summary with webID '{summaryID}' not found.  GetSummary");
            }
        }

        /// <summary>
        /// Broadcasts a list change plus a change for this summary. Unlike SvmOnSummaryChanged, it
        /// passes the unique ID as received and does not serialize it.
        /// </summary>
        public void SvmOnSummaryRenamed(string summaryuniqueid, string newname)
        {
            _eventBroadcastingService.SummaryListChanged();
            _eventBroadcastingService.SummaryChanged(summaryuniqueid);
        }

        /// <summary>
        /// Falls back to default display settings when the configuration ID has no stored client
        /// configuration.
        /// </summary>
        public DisplaySettings GetCurrentDisplaySettings(string configId)
        {
            return SettingStorage.GetClientConfiguration(configId)?.DisplaySettings ?? DisplaySettings.GetDefaults();
        }

        /// <summary>
        /// Both parameters are cast to ExpandoObject, so any other non-null type throws
        /// InvalidCastException, while null passes through as null.
        /// </summary>
        public IScreenResponse LoadPage(string TemplateName, object requestParams, object workingState)
        {
            var req = new ScreenRequest
            {
                Page = TemplateName,
                RequestParams = (ExpandoObject)requestParams,
                WorkingStateData = (ExpandoObject)workingState
            };

            return Connection.ScreenService.GetPage(req);
        }

        /// <summary>
        /// Settings page
        /// </summary>
        public IScreenResponse LoadSettingsPage(string TemplateName, string NamedConfigServerRoot)
        {
            // The settings view model is given a delegate, so the license is read from the license
            // service when it is needed, not once here.
            var vmsettings = new SettingsViewModel(() => Connection.LicenseService.GetCurrent(), PingServer, SettingStorage);
            vmsettings.Load();

            var request = new ScreenRequest
            {
                Page = TemplateName,
                RequestParams = new ExpandoObject()
            };

            ((IDictionary<string, object>)request.RequestParams)["TargetType"] = vmsettings.GetPingType();
            // The NTFS_ENABLED setting is read as a bool and passed to the page template together
            // with the ping type.
            var ntfs_enabled = vmsettings.Settings.GetSetting("NTFS_ENABLED").GetValue<bool>();
            ((IDictionary<string, object>)request.RequestParams)["NTFSEnabled"] = ntfs_enabled;
            var resp = Connection.ScreenService.GetPage(request);
            // The serialized trait tree and editable settings are attached to the response after
            // the page is generated, so the client receives the page and its current values in one
            // reply.
            resp.SerializedTraits = vmsettings.TraitTree.Serialize();
            resp.SerializedEditableSettings = vmsettings.Settings.Serialize();

            return resp;
        }

        /// <summary>
        /// Builds a share link for a collector. It takes the first underscore segment of the web ID
        /// as the session, reads the collector's data range, renders a screenshot 1080 wide with a
        /// 75-high time graph, and hands the image and a fresh collector session to the uploader. A
        /// null or empty ID throws ArgumentNullException.
        /// </summary>
        public async Task<string> GetSharePageForCollector(string webId)
        {
            if (string.IsNullOrEmpty(webId))
                throw new ArgumentNullException(@"webId");

            var shareLink = new ReportUploader(Connection.License, StringDecoder.GetString130() + Connection.License.Email);

            var collectorId = PingServer.GetCollectorIDBySessionID(webId.Split('_').First());
            var collector = await PingServer.GetCollectorByIDAsync(collectorId);
            var DataTemporals = collector.GetDataTemporals();

            var focusStart = DataTemporals.Start;
            var timeSpan = DataTemporals.End - DataTemporals.Start;

            // Limits the image to the most recent seven days. For example, data spanning 10 days
            // produces a window that starts seven days before the end, while data spanning 3 days
            // is shown in full.
            if (timeSpan.TotalDays > 7)
            {
                focusStart = DataTemporals.End - TimeSpan.FromDays(7);
            }

            // The using declaration disposes the screenshot stream when the method returns, after
            // the upload has read it.
            using var screenshot = await GetTraceScreenshotStream(webId, 75, 1080, focusStart, DataTemporals.End);

            var vmcoll = await GetVMforCollector(webId);

            var link = await shareLink.ParseStreamAsync(screenshot, vmcoll);
            return link;

        }


        /// <summary>
        /// Renders a PNG of one collector host's time graph for the window from focusStart to
        /// focusEnd. The returned MemoryStream is positioned at 0 and belongs to the caller. It
        /// throws when no canvas creator is set.
        /// </summary>
        public async Task<MemoryStream> GetTraceScreenshotStream(string collectorID, double timeGraphHeight, double width, DateTime focusStart, DateTime focusEnd)
        {
            IImageCanvas screenshotCanvas = null;

            if (_nGraphicsService.CanvasCreator == null)
            {
                throw new Exception(@"PlatformCanvasFactory is not defined");
            }
            var vm = await GetVMforCollector(collectorID);
            var temporals = vm.GetDataRange();
            var sampleData = vm.GetSessionState();
            var context = vm.Timer;

            // Tolerance takes the session's existing span (five minutes when a collector was
            // attached) before Span is replaced by the requested window.
            context.Tolerance = context.Span;
            context.ResolvedSpan = focusEnd - focusStart;
            context.Span = focusEnd - focusStart;
            context.EndTime = focusEnd;


            context.ResolvedEnd = focusEnd;
            // Anchor and reference come from the session's full data range, while the visible
            // window comes from the focus parameters.
            context.AnchorTime = temporals.End;
            context.Reference = temporals.Start;

            var host = GetHost(vm, collectorID);
            var sd = sampleData.GetTracker(host, vm.GetCollectorId());

            // The host's tracker and trace info are told the window and width before buckets are
            // polled. This makes the data resolution match the image: one bucket column per pixel
            // of width.
            sd.SetWindow(context.ResolvedSpan);
            sd.SetStartTime(context.ResolvedEnd);

            var sc = vm.GetHostTraceInfo(host);
            sc.SetResolution((int)width);
            sc.PollBuckets(true, false);

            vm.GetViewModel().Refresh(temporals.End);

            var rt = new TimegraphAndHostHistoryVM(vm, vm.GetViewModel());

            screenshotCanvas = null;

            // RenderImage calls the factory lambda with the canvas size it needs. The lambda
            // creates the canvas and captures it in screenshotCanvas, which is read after
            // rendering finishes.
            rt.RenderImage(width, timeGraphHeight, TargetColDefs, null,
                (canvasWidth, canvasHeight) => screenshotCanvas = _nGraphicsService.CanvasCreator(new Size(canvasWidth, canvasHeight)),
                null);

            var stream = new MemoryStream();
            screenshotCanvas.GetImage().SaveAsPng(stream);
            // Rewinds the stream after writing, so readers start at the beginning of the PNG
            // instead of at its end.
            stream.Position = 0;

            return stream;
        }


        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            return PingServer.GetAllSummaryDetails();
        }

        public ISummary FindSummaryByUniqueID(string actualSummaryId)
        {
            return PingServer.FindSummaryByUniqueID(actualSummaryId);
        }

        public ICollector GetCollectorByID(string collectorID)
        {
            // The null-conditional returns null when no ping server is available instead of
            // throwing.
            return PingServer?.GetCollectorByID(collectorID);
        }

        public async Task<ICollector> GetCollectorBySessionID(string sessionID)
        {
            return await PingServer.GetCollectorBySessionId(sessionID);
        }

        /// <summary>
        /// Broadcasts a comment change for the collector's session, with no host, so it applies to
        /// the whole collector. A missing collector ends the handler silently. A missing comment
        /// date is sent as DateTime.MinValue, and a missing action is sent as "change".
        /// </summary>
        private void CollectorOnCommentsChanged(ICommentChangeArgs args)
        {
            ICollector collector = GetCollectorByID(args?.CollectorID);

            if (collector == null) return;

            ParsedSessionId summaryId = new ParsedSessionId(collector.SessionID, null);

            _eventBroadcastingService.CommentChanged(
                summaryId,
                args?.Comment?.Date ?? DateTime.MinValue,
                args?.Action.ToString() ?? @"change");
        }

        /// <summary>
        /// Broadcasts every trace hop for the collector's session and host. When the event also
        /// carries a non-empty route signature, it additionally signals that the route changed.
        /// </summary>
        private void CollectorTraceHopEventHandler(ITraceEventArgs args)
        {
            if (args == null) return;

            ICollector collector = GetCollectorByID(args.CollectorId);

            if (collector == null) return;

            ParsedSessionId collectorId = new ParsedSessionId(collector.SessionID, args.HostID);

            _eventBroadcastingService?.Coll_TraceHopEvent(collectorId, args.TraceDate);

            if ((args.RouteSignature?.Length ?? 0) > 0)
            {
                _eventBroadcastingService?.SignalRouteChanged(collectorId);
            }
        }


        public IBaseConfiguration[] GetConfigurations()
        {
            return PingServer.GetConfigurations();
        }

        public ClientSettings GetClientSettings()
        {
            return SettingStorage.GetClientSettings();
        }

        public bool IsMagnetoEnabled()
        {
            return PingServer.IsMagnetoEnabled();
        }

        public ErrorReporting.StatDefinitionList GetStatDefs()
        {
            return Connection.AllStatDefs;
        }

        /// <summary>
        /// Returns the shared widened list itself, not a copy, so any change a caller makes to it
        /// is seen by every later session and caller.
        /// </summary>
        public ColumnDefList GetTargetColDefs(string target = null)
        {
            return TargetColDefs;
        }

        public ColumnDefList GetSummaryColDefs(string summary)
        {
            return SummaryColDefs;
        }



        public Task<string> CreateNewTraceAsync(
            string targetInfoNormalizedTarget,
            IPAddress targetIp,
            string targetInfoHostname,
            string configId,
            TimeSpan traceIntervalTimeSpan,
            string newSessionID,
            bool autoStart)
        {
            return PingServer.CreateNewTraceAsync(
                targetInfoNormalizedTarget,
                targetIp,
                targetInfoHostname,
                configId,
                traceIntervalTimeSpan,
                newSessionID,
                autoStart);
        }

        /// <summary>
        /// An empty or null name lets the server pick the name. The subscriptions are then resynced
        /// so the new summary's events are forwarded right away.
        /// </summary>
        public ISummary CreateNewSummary(string name = @"")
        {
            var result = string.IsNullOrEmpty(name) ? PingServer.CreateNewSummaryAutoNamed() : PingServer.CreateNewSummary(name);

            updateSummaryEvents();

            return result;
        }


        public Task<ICollector> GetCollectorByIDAsync(string collectorId)
        {
            return PingServer.GetCollectorByIDAsync(collectorId);
        }

        public bool GetDisplayCloudConnectPage()
        {
            return PingServer.GetDisplayCloudConnectPage();
        }

        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            return PingServer.GetSentinels();
        }

        public Task DeleteSentinel(string sentinelId, bool shouldUninstall)
        {
            return PingServer.DeleteSentinel(sentinelId, shouldUninstall);
        }

        public Task<ClientSentinelInfo> CreateSentinel(string name)
        {
            return PingServer.CreateSentinel(name);
        }

        public Task ForceReconnect(string sentinelId)
        {
            return PingServer.ForceReconnect(sentinelId);
        }

        public Task<string> GetSentinelConfigLinkID(string agentId)
        {
            return PingServer.GetSentinelConfigLinkID(agentId);
        }

        public Task UpdateSentinelName(string sentinelUniqueId, string newName)
        {
            return PingServer.UpdateSentinelName(sentinelUniqueId, newName);
        }

        public void SendSupportTicket(string name, string email, string problemStatement, string webClientLog)
        {
            PingServer.SendSupportTicket(name, email, problemStatement, webClientLog);
        }

        public Task<string> DeleteSessionAsync(string id)
        {
            return PingServer.DeleteSessionAsync(id);
        }

        public Task<string> LoadSession(string id)
        {
            // The server call is synchronous, and its result is wrapped in a completed task to fit
            // the async API surface.
            return Task.FromResult(PingServer.LoadSession(id));
        }

        public Task<long> GetSampleCountForSession(string sessionId)
        {
            return PingServer.GetSampleCountForSession(sessionId);
        }

        /// <summary>
        /// The result is filtered and materialized before it is wrapped, so the server list is
        /// enumerated once, here.
        /// </summary>
        public Task<ISessionSnapshot[]> GetAllStoredSessions()
        {
            // Return all the sessions, except sentinels
            var result = PingServer.GetAllStoredSessions().Where(x => x.CollectorMode != CollectorMode.Sentinel).ToArray();

            return Task.FromResult(result);
        }

        public void SendSentinelSupportTicketMessage(long sentinelId)
        {
            PingServer.SendSentinelSupportTicketMessage(sentinelId);
        }

        public ILicense GetLicense()
        {
            return Connection.License;
        }

        public string GetDefaultConfigID()
        {
            return PingServer.GetDefaultConfigID();
        }

        public ServerSettings GetServerSettings()
        {
            return SettingStorage.GetServerSettings();
        }

        /// <summary>
        /// Uses the configured default target history, and falls back to a fixed list of five
        /// targets when none is stored.
        /// </summary>
        public string[] GetTraceHistory()
        {
            return GetServerSettings().WebServerSettings.DefaultTraceTargetHistory ??
                   new[] { @"www.google.com", @"www.facebook.com", @"www.twitter.com", @"www.fqdn.loc", @"8.8.8.8" };
        }

        public IPingServer GetPingServer()
        {
            return PingServer;
        }

        public List<IPacketGenInfo> GetPacketConfigs()
        {
            return PingServer.PacketGenerators();
        }

        public List<INetworkInterfaceData> GetNetworkInterfaces()
        {
            return PingServer.NetworkInterfaces();
        }

        public IScreenResponse GetPage(ScreenRequest req)
        {
            return Connection.ScreenService.GetPage(req);
        }

        public ILicenseService GetLicenseService()
        {
            return Connection.LicenseService;
        }

        public Seldevel.Alerts.IAlertSystem GetAlertSystem()
        {
            return Connection.AlertSystem;
        }


        /// <summary>
        /// The server method takes the new name first and the ID second, the reverse of this
        /// method's parameter order.
        /// </summary>
        public void RenameSummary(string uniqueID, string newName)
        {
            PingServer.RenameSummary(newName, uniqueID);
        }

        public void DeleteSummary(string uniqueID)
        {
            PingServer.DeleteSummary(uniqueID);
        }

        public Task<string[]> GetSummaryIdsForCollector(string collectorId, int hostId)
        {
            return PingServer.GetSummaryIdsForCollector(collectorId, hostId);
        }
    }
}
