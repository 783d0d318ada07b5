/*
 * Binds at most one ICollector at a time to a session and relays its events to the session's own
 * subscribers. It keeps a HostRegistry (the session state) and a RouteTraceMonitor view model in
 * step with those events, and it drives the shared Timer window. The constructor wires the view
 * model and registry, and AttachCollector or AttachAndStart then binds a collector. Binding copies
 * the collector's settings, applies any persistence mode stored while no collector existed, sets
 * the Timer bounds and subscribes to the collector's events. Collector events flow through the
 * private handlers into the registry, Timer and view model until DetachCollector unsubscribes
 * them, and Dispose tears everything down.
 */
using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Threading.Tasks;
using AngleSharp;
using Seldevel.Model;
using Seldevel.Licensing;
using Seldevel.Common;
using Seldevel.Persistence;
using Seldevel.Controller;
using Seldevel.Settings;
namespace Annotations {
	/// <summary>
	/// This represents the data collection side of this application.
	/// This monitors a trace route to a specified target.
	/// </summary>
	public class CollectorSession : Events.SessionBase {
		/// <summary>
		/// Receives the new isApplied value whenever SetActive actually changes it.
		/// </summary>
		public delegate void RunningChangedHandler (bool isActive);


		/// <summary>
		/// Its current EffectiveMode is read when the registry is created and on every save or
		/// export.
		/// </summary>
		public Seldevel.Licensing.ILicenseService licenseService;


		public event RunningChangedHandler RunningChanged;

		public event Archive.HostNameResolvedHandler HostNameChanged;

		public event Archive.CollectorStatusListener StatusChanged;

		public event Action<string> UINotice;

		public event Archive.TargetHostChangedHandler TargetHostChanged;

		public event Archive.TraceEventHandler TraceHop;

		public event Action<IConfigurationChangedArgs> ConfigurationChanged;

		public event Archive.TraceIntervalChangedHandler TraceIntervalChanged;

		public event Action FileInitialized;


		/// <summary>
		/// Created in the constructor; trace events reach it through OnTracert, DetachCollector
		/// clears it, and Dispose closes it.
		/// </summary>
		private Events.HostRegistry hostRegistry;
		public sealed override Events.HostRegistry GetSessionState() {
			return hostRegistry;
		}
		protected sealed override void SetSessionState(Events.HostRegistry value) {
			hostRegistry = value;
		}

		/// <summary>
		/// Starts true in the constructor and is passed to the registry with each trace event.
		/// </summary>
		private bool isApplied;
		public new bool GetPrimarySample() {
			return this.isApplied;
		}
		/// <summary>
		/// Returns early on an unchanged value, so RunningChanged fires only on a real change.
		/// Turning off records the Timer's IsActive, and turning on restores it only if it was
		/// true. Example: Timer active, SetActive(false) stores wasActive = true, and a later
		/// SetActive(true) sets Timer.IsActive back to true.
		/// </summary>
		public void SetActive(bool value) {
			if (isApplied == value)
				return;
			isApplied = value;
			if (isApplied == true) {
				if (wasActive) {
					Timer.IsActive = true;
				}
			}
			else {
				wasActive = Timer.IsActive;
			}
			if (RunningChanged != null) 
				RunningChanged(isApplied);
		}


		/// <summary>
		/// The handler passed to the constructor as Logger; OnTraceEvent uses it to run the anchor
		/// update with a 500 ms limit.
		/// </summary>
		private Events.DelayedActionHandler delayedActions;
		public new Events.DelayedActionHandler GetSecondarySample() {
			return delayedActions;
		}
		private void SetDelayedActions(Events.DelayedActionHandler value) {
			delayedActions = value;
		}
		/// <summary>
		/// The current target host, even if the trace is not running
		/// </summary>
		public new Seldevel.Model.IHost GetGeneralSettings() {
			// Null when no collector is attached.
			return collector?.TargetHost;
		}

		/// <summary>
		/// The target's IP Address, even if the trace isn't running
		/// </summary>
		public new System.Net.IPAddress IsRunning => GetGeneralSettings()?.IPAddress;

		/// <summary>
		/// The target as the user typed it before it was converted to an IP address
		/// </summary>
		public string GetOriginalTarget() {
			return collector?.OriginalTarget;
		}


		public event Action<Seldevel.Persistence.SessionPersistenceMode> SessionPersistenceModeChanged;

		/// <summary>
		/// Returns the status of the ICollector being used by this trace
		/// </summary>
		public new Seldevel.Controller.CollectorStatus GetElapsed() {
			// Reports Uninitialized when no collector is attached.
			return collector?.GetStatus() ?? CollectorStatus.Uninitialized;
		}

		public string ReadConfigurationName() {
			return collector?.GetConfigurationName();
		}
		public System.Threading.Tasks.Task<string> ReadConfigurationNameAsync() {
			// Without a collector it returns a completed task holding null rather than a null
			// task, so awaiting callers do not throw.
			return collector?.GetConfigurationNameAsync() ?? System.Threading.Tasks.Task.FromResult<string>(null);
		}

		/// <summary>
		/// Indicates whether there is a driver collector associated with this object
		/// </summary>
		public bool HasCollector => collector != null;

		/// <summary>
		/// Returns whether or not the driver object has an ICollector running
		/// </summary>
		public bool IsRunning2 => collector?.GetStatus() == Seldevel.Controller.CollectorStatus.Running;
		/// <summary>
		/// Also true with no collector, since a null status never equals Running.
		/// </summary>
		public bool IsNotRunning => !IsRunning2;

		/// <summary>
		/// Returns whether the target uses an IPv6 address
		/// </summary>
		public bool IsIPv6Target {
			get {
				var TargetAddress = IsRunning;
				if (TargetAddress == null)
					return false;
				return TargetAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6;
			}
		}


		private Seldevel.Controller.ICollector collector;
		private string configuration;
		/// <summary>
		/// Read back by GetPersistenceModeAsync while no collector exists.
		/// </summary>
		private System.Nullable<Seldevel.Persistence.SessionPersistenceMode> pendingPersistenceMode; // Contains the persistence mode to set right after it's initialized
		/// <summary>
		/// Holds the last mode read from the collector, or the pending mode; cleared once
		/// AttachCollector applies the pending mode.
		/// </summary>
		private System.Nullable<Seldevel.Persistence.SessionPersistenceMode> persistedMode;
		private Events.RouteTraceMonitor viewModel;

		public override string GetName() {
			return configuration;
		}

		/// <summary>
		/// The local value is forwarded to any attached collector; AttachCollector later overwrites
		/// it with the collector's configuration ID.
		/// </summary>
		public override void SetName(string value) {
			configuration = value;
			if (this.HasCollector)
				collector.SetConfiguration(value);
		}
		private System.TimeSpan interval;
		/// <summary>
		/// The user's requested trace interval
		/// </summary>
		public override System.TimeSpan GetInterval() {
			return interval;
		}
		/// <summary>
		/// The local interval is kept even if the collector rejects it; such errors go to
		/// RaiseError instead of propagating.
		/// </summary>
		public override void SetInterval(System.TimeSpan value) {
			interval = value;
			if (this.HasCollector) {
				try {
					collector.SetTraceInterval(value);
				}
				catch (Exception ex) {
					base.RaiseError(ex);
				}
			}
		}
		/// <summary>
		/// With a collector the mode goes straight to it and neither local field changes; without
		/// one it is stored for AttachCollector to apply.
		/// </summary>
		public async System.Threading.Tasks.Task SetPersistenceModeAsync(SessionPersistenceMode value) {
			if (this.HasCollector)
				await collector.SetPersistenceMode(value);
			else {
				pendingPersistenceMode = value;
				SetPersistedMode(pendingPersistenceMode);
			}
		}

		/// <summary>
		/// Returns the Collection driver's ID.
		/// </summary>
		public string GetCollectorId() {
			return collector?.CollectorID;
		}


		/// <summary>
		/// The associated ICollector, or null if there isn't one
		/// </summary>
		public Seldevel.Controller.ICollector GetCollector() {
			return collector;
		}

		/// <summary>
		/// The field is read once, so the null check and the call use the same instance. Without a
		/// collector the pending mode is returned, which may be null.
		/// </summary>
		public async Task<Seldevel.Persistence.SessionPersistenceMode?> GetPersistenceModeAsync() {
			var iCollector = collector;
			if (iCollector != null) {
				SetPersistedMode(await iCollector.GetPersistenceModeAsync());
				return GetPersistedMode();
			}

			return pendingPersistenceMode;
		}

		public System.Nullable<Seldevel.Persistence.SessionPersistenceMode> GetPersistedMode() {
			return persistedMode;
		}
		private void SetPersistedMode(System.Nullable<Seldevel.Persistence.SessionPersistenceMode> value) {
			persistedMode = value;
		}

		public Events.RouteTraceMonitor GetViewModel() {
			return viewModel;
		}
		private void SetViewModel(Events.RouteTraceMonitor value) {
			viewModel = value;
		}


		/// <summary>
		/// Timer activity captured by SetActive(false) and consulted by SetActive(true).
		/// </summary>
		private bool wasActive;



		public string GetSessionId() {
			return collector?.SessionID;
		}

		/// <summary>
		/// Returns true if there is a trace file being used that's been saved as a file
		/// </summary>
		public bool IsPersisted() {
			return this.collector.HasBeenPersisted();
		}

		/// <summary>
		/// The view model is built first because it takes this session and the column list. The
		/// registry needs the license's EffectiveMode, and its RelayCall routes index lookups to
		/// the view model's hop index. The interval defaults to the ping server's value until a
		/// collector supplies its own.
		/// </summary>
		public CollectorSession(Seldevel.Controller.IPingServer PingServer, Seldevel.Licensing.ILicenseService LicenseService, Seldevel.Settings.DisplaySettings DisplaySettings, Seldevel.Settings.GeneralSettings GeneralSettings, ErrorReporting.ColumnDefList Persistence, Events.DelayedActionHandler Logger) : base(PingServer, DisplaySettings, GeneralSettings) {
			isApplied = true;
			this.SetDelayedActions(Logger);
			pingServer = PingServer;
			this.licenseService = LicenseService;
			base.SetPrimarySample(Persistence);
			base.SetSecondarySample(Persistence);
			this.SetViewModel(new Events.RouteTraceMonitor(this, Persistence, null, 1.0f));
			GetViewModel().HostLookup = GetTargetHost;
			GetViewModel().HostFilter = IsRelevant;
			GetViewModel().ErrorRaised += RaiseError;
			this.SetSessionState(new Events.HostRegistry(pingServer, this, false, this.licenseService.GetCurrent().EffectiveMode));
			GetSessionState().OnHostResolved += RaiseError;
			GetSessionState().OnTrace += OnRegistryChanged;
			GetSessionState().RelayCall = new Events.HostRegistry.HostRegistryHandler(GetHostIndex);
			Timer.ResolvedChanged += LoadData;
			interval = pingServer.GetDefaultTraceInterval();
		}

		/// <summary>
		/// Adapts GetHostIndex to the registry's handler signature; ReportFile is ignored.
		/// </summary>
		private int GetHostIndex(Seldevel.Model.IHost host, string ReportFile) {
			return GetHostIndex(host);
		}
		/// <summary>
		/// After the view model is told to refilter, the Timer is adjusted only when TryRefresh
		/// returns false. In that case Offset mode becomes Anchored, the default mode gets an
		/// active Timer, and other modes are left alone.
		/// </summary>
		private void OnRegistryChanged(Events.RegistryEventArgs u) {
			GetViewModel().NotifyFiltered();
			if (GetSessionState().TryRefresh() == false) {
				if (Timer.Mode == global::Events.TimeWindow.TimeWindowMode.Offset) {
					Timer.Mode = global::Events.TimeWindow.TimeWindowMode.Anchored;
				}
				else {
					if (Timer.Mode == default(global::Events.TimeWindow.TimeWindowMode)) {
						Timer.IsActive = true;
					}
				}
			}
		}


		/// <summary>
		/// &amp;&amp; binds tighter than ||, so Relative and Offset always queue a refresh. The
		/// default mode and Anchored queue one only while the Timer is inactive or the collector is
		/// not running, and modes not listed never queue here.
		/// </summary>
		private void LoadData() {
			if (Timer.Mode == global::Events.TimeWindow.TimeWindowMode.Relative || Timer.Mode == global::Events.TimeWindow.TimeWindowMode.Offset || (Timer.Mode == default(global::Events.TimeWindow.TimeWindowMode) || Timer.Mode == global::Events.TimeWindow.TimeWindowMode.Anchored) && (Timer.IsActive == false || IsRunning2 == false)) {
				GetViewModel().QueueRefresh(Timer.ResolvedEnd);
			}
		}


		/// <summary>
		/// The view model is updated for every host. The target's alias and name are updated, and
		/// TargetHostResolved fires, only when the host ID matches the target.
		/// </summary>
		protected virtual void OnHostNameResolved(Seldevel.Model.IHostNameResolutionArgs e) {
			GetViewModel().NotifyHostMatch(e.HostID, e.AliasName, e.HostName);
			if (HostNameChanged != null) 
				HostNameChanged(e);
			if (this.GetGeneralSettings()?.HostID == e.HostID) {
				GetGeneralSettings().AliasName = e.AliasName;
				GetGeneralSettings().HostName = e.HostName;

				if (this.TargetHostResolved != null)
					TargetHostResolved(this.GetGeneralSettings());
			}
		}

		public event Action<Seldevel.Model.IHost> TargetHostResolved;

		/// <summary>
		/// Subscribers see the hop before the registry records it. The anchor only ever moves
		/// forward, and the update runs through the delayed handler. A cancellation or timeout
		/// there is swallowed, so the trace is still queued to the view model when the Timer is
		/// live.
		/// </summary>
		protected virtual void OnTraceEvent(Seldevel.Model.ITraceEventArgs e) {
			if (this.TraceHop != null) 
				this.TraceHop(e);
			GetSessionState().OnTracert(e, this.GetPrimarySample());
			if (Timer.AnchorTime < e.TraceDate) {
				try {
					this.GetSecondarySample().Invoke((Action)(() => {
						Timer.AnchorTime = e.TraceDate;
					}), global::System.TimeSpan.FromMilliseconds(500));
				}
				catch (System.OperationCanceledException) {
				}
				catch (System.TimeoutException) {
				}
			}
			if (Timer.IsLive) {
				GetViewModel().QueueTrace(e.HostID, e.TraceDate, e.RouteHosts);
			}
		}

		/// <summary>
		/// Also reached from the registry through RelayCall.
		/// </summary>
		public int GetHostIndex(Seldevel.Model.IHost host) {
			return GetViewModel().GetHopIndex(host);
		}

		/// <summary>
		/// False when there is no target host.
		/// </summary>
		public bool IsSameHost(Seldevel.Model.IHost host) {
			if (this.GetGeneralSettings() == null)
				return false;
			return this.GetGeneralSettings().HostID == host.HostID;
		}

		/// <summary>
		/// Calls GetTracker for the target host and discards the returned tracker.
		/// </summary>
		public void RefreshHostRecord() {
			GetSessionState().GetTracker(this.GetGeneralSettings(), GetCollectorId());
		}

		/// <summary>
		/// A null collector is ignored, while a second attach throws. The collector's configuration
		/// and interval replace the local values. Collectors needing whole-data aggregation force
		/// an active, Absolute, five-minute Timer window. With SetupEvents false none of the
		/// handlers are subscribed, so hops and status changes do not reach this session.
		/// </summary>
		public void AttachCollector(Seldevel.Controller.ICollector ex, bool SetupEvents = true) {
			if (ex == null)
				return;

			if (HasCollector) {
				throw new Exception(aka.Messages2.CollectorAlreadyAttached());
			}

			collector = ex;
			configuration = collector.GetConfigurationID();
			interval = collector.GetTraceInterval();
			if (collector.RequiresEntireDataAggregation()) {
				Timer.Mode = global::Events.TimeWindow.TimeWindowMode.Absolute;
				Timer.Span = TimeSpan.FromMinutes(5);
				Timer.IsActive = true;
			}

			if (pendingPersistenceMode != null) {
				// Blocks the calling thread until the collector accepts the mode, then clears both
				// local fields.
				collector.SetPersistenceMode(pendingPersistenceMode.Value).GetAwaiter().GetResult();
				pendingPersistenceMode = null;
				SetPersistedMode(null);
			}

            // These bounds later clamp the range used by SaveTraceDataAsync.
            IDateTimeRange t = ex.GetDataTemporals();

            Timer.Reference = t.Start;
            Timer.AnchorTime = t.End;
			if (SetupEvents == true) {
				collector.TraceHopEvent += OnTraceEvent;
				collector.HostHasAlertChanged += OnHostAlertChanged;
				collector.HostNameChanged += OnHostNameResolved;
				collector.StatusChanged += OnCollectorStatus;
				collector.UINotice += OnNotice;
				collector.PersistenceModeChanged += OnPersistenceModeChange;
				collector.ConfigurationChanged += OnConfigurationChanged;
				collector.TraceIntervalChanged += OnTraceIntervalChanged;
				collector.TargetHostChanged += OnTargetHostChanged;
				collector.CustomColumnChanged += UpdateHopDetail;
			}
			// Subscribers learn the collector's current mode as soon as it is attached.
			if (SessionPersistenceModeChanged != null)
				SessionPersistenceModeChanged.Invoke(collector.GetPersistenceMode());

			GetViewModel().SetCollector(collector);
			if (FileInitialized != null)
				FileInitialized.Invoke();

        }

		private void OnTargetHostChanged(Seldevel.Controller.ITargetHostChangedArgs e) {
			if (TargetHostChanged != null)
				TargetHostChanged.Invoke(e);
		}

		private void OnHostAlertChanged(Seldevel.Controller.IHostHasAlertChangedArgs e) {
			GetViewModel().NotifyHostState(e.HostID, e.HasAlert);
		}

		/// <summary>
		/// The cached configuration follows changes made on the collector side, so GetName stays
		/// current.
		/// </summary>
		private void OnConfigurationChanged(Seldevel.Controller.IConfigurationChangedArgs e) {
			configuration = e.ConfigurationID;
			if (ConfigurationChanged != null)
				ConfigurationChanged(e);
		}

		/// <summary>
		/// The cached interval follows changes made on the collector side, so GetInterval stays
		/// current.
		/// </summary>
		private void OnTraceIntervalChanged(Seldevel.Controller.ITraceIntervalChangedArgs e) {
			interval = e.Interval;
			if (TraceIntervalChanged != null)
				TraceIntervalChanged(e);
		}

		private void OnPersistenceModeChange(Seldevel.Controller.ISessionPersistenceModeChangedEventArgs e) {
			if (SessionPersistenceModeChanged != null)
				SessionPersistenceModeChanged(e.NewMode);
		}

		private void OnNotice(string obj) {
			if (UINotice != null)
				UINotice(obj);
		}

		/// <summary>
		/// A change to a custom column refreshes the view up to the Timer's resolved end.
		/// </summary>
		private void UpdateHopDetail() {
			GetViewModel().QueueRefresh(Timer.ResolvedEnd);
		}

		/// <summary>
		/// Events carrying another collector's ID are ignored. A Paused or Running status
		/// repurposes the registry, and the non-short-circuit | gives the same result as ||.
		/// </summary>
		private void OnCollectorStatus(Seldevel.Controller.ICollectorStatusEventArgs e) {
			if (e.CollectorID == GetCollectorId()) {
				if (e.NewStatus == Seldevel.Controller.CollectorStatus.Paused | e.NewStatus == Seldevel.Controller.CollectorStatus.Running) {
					RefreshRegistry();
				}
				if (StatusChanged != null) {
					StatusChanged(e);
				}
			}
		}


		/// <summary>Creates a new trace and sets it as the current collector</summary>
		public async Task CreateTraceAsync(string AliasName, System.Net.IPAddress IPAddress, string HostName, string DisplayTarget, TimeSpan TraceInterval, bool AutoStart) {
			// The trace is created first and then looked up by its key; a null lookup attaches
			// nothing, and an existing collector makes AttachCollector throw after the trace
			// exists.
			var NewTraceKey = await pingServer.CreateNewTraceAsync(AliasName, IPAddress, HostName, DisplayTarget, TraceInterval, null, AutoStart);
			var NewTrace = await pingServer.GetCollectorByIDAsync(NewTraceKey);
			if (NewTrace != null) {
				AttachCollector(NewTrace, true);
			}
		}

		/// <summary>
		/// The Timer's resolved window is used only when both dates are default. The range is then
		/// clamped to Reference..AnchorTime. Example: a 10:00–10:30 window with data spanning
		/// 10:05–10:20 is saved as 10:05–10:20. The bytes are written as returned and the stream is
		/// left open.
		/// </summary>
		public async Task SaveTraceDataAsync(System.IO.Stream csvFile, int rowid = -1, System.DateTime SampleStart = new DateTime(), System.DateTime SampleEnd = new DateTime()) {
			if (SampleStart == default(System.DateTime)) {
				if (SampleEnd == default(System.DateTime)) {
					SampleStart = Timer.ResolvedStart;
					SampleEnd = Timer.ResolvedEnd;
				}
			}
			if (SampleEnd > Timer.AnchorTime) {
				SampleEnd = Timer.AnchorTime;
			}
			if (SampleStart < Timer.Reference) {
				SampleStart = Timer.Reference;
			}
			byte[] data = await pingServer.SavePP2(this.GetCollectorId(), SampleStart, SampleEnd, rowid, this.licenseService.GetCurrent().EffectiveMode);
			csvFile.Write(data, 0, data.Length);
		}

		public async Task ExportTraceDataAsync(System.IO.Stream csvFile) {
			// Passes default dates and -1 directly, without the clamping SaveTraceDataAsync
			// applies.
			byte[] data = await pingServer.SavePP2(this.GetCollectorId(), new System.DateTime(), new DateTime(), -1, this.licenseService.GetCurrent().EffectiveMode);
			csvFile.Write(data, 0, data.Length);
		}

		public void WriteCsv(System.IO.Stream csvFile, bool IsRemote, string remoteTraceIndex, long sessionid, long id) {
			// Disposing the StreamWriter also closes csvFile.
			using (var sw = new StreamWriter(csvFile, System.Text.Encoding.UTF8)) {
				string csvRet = this.collector.GetCsvString(IsRemote, remoteTraceIndex, sessionid, id);
				sw.Write(csvRet);
			}
		}

		public Events.HostLatencyTracker GetHostTraceInfo(Seldevel.Model.IHost host) {
			return GetSessionState().GetTracker(host, GetCollectorId());
		}

		public Seldevel.Model.IRouteHostStats GetTraceStats(int[] Rows, System.DateTime SampleStart, System.DateTime SampleEnd) {
			// Null Rows asks for all hosts, otherwise only those host IDs; the base's stat
			// definitions are attached to any non-null result.
			var StatData = Rows == null ? collector.GetTraceStats(SampleStart, SampleEnd, base.GetPrimarySample().StatDefs.GetDefinitionNames()) : collector.GetTraceStatsByHostIDs(Rows, SampleStart, SampleEnd, base.GetPrimarySample().StatDefs.GetDefinitionNames());
			if (StatData != null) {
				StatData.SetStatDefs(base.GetPrimarySample().StatDefs);
			}
			return StatData;
		}
		public void StartCollector() {
			this.collector.Start();
		}

		/// <summary>
		/// Does nothing when there is no collector or it is not running.
		/// </summary>
		public void PauseCollector() {
			if (HasCollector) {
				if (collector.GetStatus() == Seldevel.Controller.CollectorStatus.Running)
					collector.Pause();
			}
		}

		private void RefreshRegistry() {
			this.GetSessionState().Repurpose();
		}

		/// <summary>
		/// Throws instead of returning null when there is no collector or its ID is blank.
		/// </summary>
		public Seldevel.Model.IHost GetHostById(int hostid) {
			if (!HasCollector) {
				throw new Exception(aka.Messages2.NoCollector());
			}
			if (string.IsNullOrWhiteSpace(GetCollectorId())) {
				throw new Exception(aka.Messages2.NoCollectorId());
			}

			return collector.GetHost(hostid);
		}

		/// <summary>
		/// The view model is stopped and registry data cleared even without a collector. Handlers
		/// are removed from the instance the ping server returns for this collector ID, and the
		/// field is cleared in every case. Only removeControllers closes that instance.
		/// </summary>
		public void DetachCollector(bool removeControllers) {
			GetViewModel().Stop();
			this.GetSessionState().ClearTraceData();
			if (HasCollector) {
				var Collector = pingServer.GetCollectorByID(this.GetCollectorId());
				if (Collector != null) {
					Collector.TraceHopEvent -= OnTraceEvent;
					Collector.HostHasAlertChanged -= OnHostAlertChanged;
					Collector.HostNameChanged -= OnHostNameResolved;
					Collector.StatusChanged -= OnCollectorStatus;
					Collector.UINotice -= OnNotice;
					Collector.PersistenceModeChanged -= OnPersistenceModeChange;
					Collector.ConfigurationChanged -= OnConfigurationChanged;
					Collector.TraceIntervalChanged -= OnTraceIntervalChanged;
					Collector.TargetHostChanged -= OnTargetHostChanged;
					Collector.CustomColumnChanged -= UpdateHopDetail;
					if (removeControllers) {
						Collector.Close(false);
					}
				}
			}
			collector = null;
		}

		/// <summary>
		/// Handlers are removed first, then the collector is detached without closing it. The view
		/// model and registry are shut down last, after the base disposes.
		/// </summary>
		public override void Dispose() {
			Timer.ResolvedChanged -= LoadData;
			GetSessionState().OnHostResolved -= RaiseError;
			GetSessionState().OnTrace -= OnRegistryChanged;
			GetViewModel().ErrorRaised -= RaiseError;
			if (HasCollector) {
				DetachCollector(false);
			}

			base.Dispose();
			GetViewModel().Shutdown();
			GetSessionState().Close();
		}
		/// <summary>
		/// Throws when no collector is attached.
		/// </summary>
		public IDateTimeRange GetDataRange() {
			if (!HasCollector)
				throw new Exception(aka.Messages2.NoCollectorForRange());

			return collector.GetDataTemporals();
		}
		/// <summary>
		/// The first known time this trace came into existance, which might be different
		/// than the date time the trace itself was actually started
		/// </summary>
		public System.DateTime GetFirstStartedAt() {
			// Returns default(DateTime) when there is no collector.
			return collector?.FirstStartedAt ?? default(System.DateTime);
		}

		/// <summary>
		/// Assigns a new ICollector to this object.
		/// </summary>
		public void AttachAndStart(Seldevel.Controller.ICollector NewDriver) {
			// A null driver throws, unlike AttachCollector, which ignores null. An Uninitialized
			// driver takes this session's name and interval; any other status makes the session
			// adopt the driver's. The Timer is made active and Absolute before attaching, then a
			// refresh is queued and the view model started.
			if (NewDriver == null) {
				throw new Exception(aka.Messages2.CollectorIsNull());
			}

			if (NewDriver.GetStatus() == Seldevel.Controller.CollectorStatus.Uninitialized) {
				NewDriver.SetConfiguration(this.GetName());
				NewDriver.SetTraceInterval(this.GetInterval());
			}
			else {
				this.SetName(NewDriver.GetConfigurationID());
				this.SetInterval(NewDriver.GetTraceInterval());
			}

			Timer.IsActive = true;
			Timer.Mode = global::Events.TimeWindow.TimeWindowMode.Absolute;
			AttachCollector(NewDriver, true);
			this.GetViewModel().QueueRefresh(Timer.ResolvedEnd);
			this.GetViewModel().Start();
		}

		/// <summary>
		/// Forces a DNS re-resolve for the specified host
		/// </summary>
		public void ReResolveDns(int hostid) {
			this.collector.ReResolveDnsName(hostid);
		}
		public void RenameHost(Seldevel.Model.IHost host, string NewName) {
			this.collector.RenameHost(host.HostID, NewName);
		}
		/// <summary>
		/// Each registry host except the target, compared by reference, is passed to
		/// OnDnsUnresolved along with the collector's ID.
		/// </summary>
		public void PropagateCollectorId() {
			List<Seldevel.Model.IHost> x = GetSessionState().GetHosts();
			foreach (Seldevel.Model.IHost host in x) {
				if ((host != this.collector.TargetHost))
					GetSessionState().OnDnsUnresolved(host.HostID, this.collector.CollectorID);
			}
		}

		/// <summary>
		/// Matches a case-insensitive substring against the host name, then the IP text, then the
		/// alias, and the first hit wins. An empty SearchText matches any attached collector, since
		/// IndexOf returns 0 for it.
		/// </summary>
		public override bool TryGetCollector(string SearchText, out Seldevel.Controller.ICollector Result) {
			Result = null;

			if (collector == null)
				return false;

			if (collector.TargetHost.HostName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0) {
				Result = collector;
				return true;
			}

			if (collector.TargetHost.IPAddress.ToString().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0) {
				Result = collector;
				return true;
			}

			if (collector.TargetHost.AliasName.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0) {
				Result = collector;
				return true;
			}

			return false;
		}


		/// <summary>
		/// Serves as the view model's HostLookup.
		/// </summary>
		private Seldevel.Model.IHost GetTargetHost() {
			return collector.TargetHost;
		}

		/// <summary>
		/// Serves as the view model's HostFilter, deferring to the registry.
		/// </summary>
		private bool IsRelevant(Seldevel.Model.IHost host) {
			return this.GetSessionState().IsRelevant(host);
		}
	}
}
