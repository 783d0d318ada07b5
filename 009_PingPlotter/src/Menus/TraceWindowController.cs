/*
 * Runs a single-target trace window on macOS. The constructor builds a CollectorSession view
 * model, connects the grid, time slider and persistence menu, and subscribes to view model, timer
 * and server events, and OnClosed detaches those event handlers again. Most handlers post their
 * work to the main thread before touching views. OpenTraceTargetAsync resolves a target and asks
 * the ping server for a new trace; ApplyCollector then attaches the collector, reloads settings
 * and refreshes the controls through OnCollectorStatusChanged. The slider's range and thumb follow
 * the session timer, and ContentView and RestoreWindowDetails save and restore the window's layout
 * and graph state in matching formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using a;
using AlertLog.Views;
using App.Platform;
using AppKit;
using AppShell;
using AppUi;
using b;
using Controls;
using CoreGraphics;
using FensaNiaShared;
using Foundation;
using LocalizationResources;
using MagHubShared;
using PingPlotter.Mac;
using Ui;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Utils;
using Seldevel.ViewModel;
using ScanCommandRunner = A.ScanCommandRunner;
using TimeGraphMode = Events.TimeWindow.TimeWindowMode;

namespace Menus
{
	using Strings = LocalizationResources.Strings;
	/// <summary>
	/// Provides common functionality for a traced target window.
	/// </summary>
	public partial class TraceWindowController : TraceWindowController2
	{
		#region Private Members

		/// <summary>
		/// Row context menu for the grid. It is built in the constructor from the grid's
		/// selected-rows callback and the target service.
		/// </summary>
		private TraceMenu _DrawerManager;

		/// <summary>
		/// Set by TitlebarAccessory when it pauses a running collector, so that ControlPanel()
		/// restarts that collector once and then clears the flag.
		/// </summary>
		private bool restoreTalkerViewOnActiveAgain;

		#endregion

		#region Public Members

		/// <summary>
		/// The window's view model, <see cref="Annotations.CollectorSession" />
		/// </summary>
		[Obfuscation(Exclude = true)]
		public Annotations.CollectorSession ViewModel
		{
			// A direct cast: it returns null when no session is set and throws
			// InvalidCastException if the base session has another type.
			get => (Annotations.CollectorSession)base.Session();
			set => SetSession(value);
		}
        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        public TraceWindowController()
		{
			// The view model is created first because the lines below read ViewModel, for example
			// IsSameHost and the event subscriptions.
			InitializeViewModel();

			Initialize(GridType.SingleTarget);
			// This Target/Action pair sends slider moves to OnSearchFieldChanged through its
			// exported valueChanged: selector.
			Window.ContentView.TimeSliderView.Slider
				.Target = this;
			Window.ContentView.TimeSliderView.Slider
				.Action = new ObjCRuntime.Selector("valueChanged:");

			GridTableView()
				.IsTargetHost = ViewModel.IsSameHost;
			GridTableView()
				.GetTargetHost = GetTargetHost;

			// The menu reads the selection lazily through the grid's GetSelectedTableRows
			// delegate, so it sees whichever rows are selected when it opens.
			_DrawerManager = new TraceMenu(
				new ItemListProvider(GridTableView()
					.GetSelectedTableRows),
				base.TargetService()
			);

			GridTableView()
				.SetRowContextMenu(_DrawerManager);

			// The four persistence menu items and the selector view's double-click each get a
			// handler here, and OnClosed removes every one of them.
			base.ControlPanel()
				.PersistenceSelector
				.Menu
				.KeepItem()
				.Activated += KeepHistoryOnlyMenuItem_Activated;
			base.ControlPanel()
				.PersistenceSelector
				.Menu
				.DiscardOnCloseItem()
				.Activated += ClearHistoryMenuItem_Activated;
			base.ControlPanel()
				.PersistenceSelector
				.Menu
				.CloseItem()
				.Activated += CloseTabMenuItem_Activated;
			base.ControlPanel()
				.PersistenceSelector
				.Menu
				.HideTargetItem()
				.Activated += DiscardAndCloseMenuItem_Activated;
			base.ControlPanel()
				.PersistenceSelector
				.View
				.AddDoubleClickHandler(OnViewActivated);

			UpdateWindowTitle();

			ViewModel.UINotice += ShowTimestampedNotice;

			// Several HandleViewRequest overloads exist, and C# binds each subscription to the
			// overload whose parameters match that event's delegate.
			ViewModel.GetViewModel().StatsChanged += HandleViewRequest;
			base.TargetService()
				.Scheduler = HandleViewRequest;
			ViewModel2()
				.AddGraphSelected(HandleViewRequest);

			// The server is app-wide and outlives this window, so OnClosed must remove this
			// handler again.
			AppDelegate.PingServer()
				.MagnetoSentinelOnlineStatusChanged += SidekickOnlineStatusChanged;
		}

		/// <summary>
		/// Slider values are Unix times. The value is converted to a UTC position, and a value
		/// outside DateTime's range falls back to the current time.
		/// </summary>
		[Action("valueChanged:")]
		public void OnSearchFieldChanged(NSObject sender)
		{
			FormattedSlider slider = sender as FormattedSlider;
			DateTime position;
			try
			{
				position = DateTimeExtensions.FromUnixTime((long)slider.DoubleValue)
					.ToUniversalTime();
			}
			catch (ArgumentOutOfRangeException)
			{
				position = DateTime.UtcNow.ToUniversalTime();
			}

			// Code that sets DoubleValue itself clears UpdateView around the write, so only user
			// moves realign the graphs.
			if (slider.UpdateView)
			{
				base.TargetService()
					.AlignGraphs((Events.HostLatencyTracker)null, position, base.SessionOptions()
						.Tolerance);
				// IsActive is true when the thumb's gap to MaxValue is less than twice the trace
				// interval in milliseconds. For example, with a 1000 ms interval the gap must be
				// under 2000.
				base.SessionOptions()
					.IsActive = (Math.Abs(slider.MaxValue - slider.DoubleValue)
						< ((Events.SessionBase)ViewModel).GetInterval()
							.TotalMilliseconds * 2d);
			}
		}

		/// <summary>
		/// Ignores sentinels other than the one behind this window's collector. With no view model
		/// or collector the right side is null, so any non-null ID returns here.
		/// </summary>
		private void SidekickOnlineStatusChanged(IMagnetoSentinelOnlineStatusChangedArgs args)
		{
			if (args.SentinelUniqueID != ViewModel?.GetCollector()?.SentinelID)
			{
				return;
			}

			BeginInvokeOnMainThread(() =>
			{
				if (!args.IsOnline)
				{
					// Looks up a display name for the notice. A sentinel that is not in the list
					// is shown by its unique ID.
					IClientSentinelInfo sentinel = AppDelegate.sentinelList
						.FirstOrDefault(s => s.UniqueID == args.SentinelUniqueID);
					GridView()
						.ShowNoticeBar(string.Concat(
							StringTable.CachedString963(),
							sentinel?.Name ?? args.SentinelUniqueID,
							StringTable.CachedString964()));
					return;
				}

				GridView()
					.HideNoticeBar();
			});
		}

		/// <summary>
		/// Sets the visibility of the client, interval and focus dropdown popups. It does nothing
		/// without a client dropdown or when HandleDefaultConfig is false.
		/// </summary>
		public override void DeactivateContent()
		{
			if (base.ControlPanel()?.ClientDropdown == null
				|| !AppDelegate.Instance()
					.HandleDefaultConfig())
			{
				return;
			}

			Annotations.CollectorSession viewModel = ViewModel;
			bool isTracing;
			if (viewModel == null)
			{
				isTracing = false;
			}
			else
			{
				// A missing collector gives a null status, which counts as not tracing.
				CollectorStatus? status = viewModel.GetCollector()?.GetStatus();
				isTracing = status == CollectorStatus.Running;
			}

			// While tracing, the client dropdown is hidden and the interval and focus dropdowns
			// follow the connection state. Otherwise only the client dropdown follows it.
			if (isTracing)
			{
				base.ControlPanel()
					.ClientDropdown
					.SetPopupVisible(false);
				base.ControlPanel()
					.IntervalDropdown
					.SetPopupVisible(AppDelegate.Instance()
						.IsMagnetoConnected());
				base.ControlPanel()
					.FocusDropdown
					.SetPopupVisible(AppDelegate.Instance()
						.IsMagnetoConnected());
				return;
			}

			base.ControlPanel()
				.ClientDropdown
				.SetPopupVisible(AppDelegate.Instance()
					.IsMagnetoConnected());
		}

		/// <summary>
		/// The answer comes from CanRunTrace. A refusal also shows the free time-graph limitation
		/// before returning false.
		/// </summary>
		private bool CanDisplayTimeGraph(IHost host, string configurationId)
		{
			if (CanRunTrace(host))
			{
				return true;
			}

			ShowFreeTimegraphLimitation();
			return false;
		}

		private void ShowTimestampedNotice(string message)
		{
			if (string.IsNullOrEmpty(message))
			{
				return;
			}

			BeginInvokeOnMainThread(() =>
			{
				// The notice bar reads local date, separator, local time, separator, then the
				// message.
				string text = string.Concat(
					DateTime.Now.ToShortDateString(),
					StringTable.aj(),
					DateTime.Now.ToShortTimeString(),
					StringTable.aj(),
					message);
				GridView()
					.ShowNoticeBar(text);
			});
		}

		/// <summary>
		/// Selects the grid row whose trace graph belongs to hostId. Row data is mapped back to its
		/// row view so the row's index can be found.
		/// </summary>
		private void HandleViewRequest(string caption, int hostId)
		{
			// ToDictionary throws ArgumentException if two rows return the same row data.
			Dictionary<Events.RouteHostEntry, GridRowView> rowToViewMap = GridTableView()
				.Rows
				.ToDictionary(
					r => r.GetRowData(),
					r => r
				);

			Events.RouteHostEntry targetTrace = GridTableView()
				.GetTraceGraphRows()
				.FirstOrDefault(vm => vm.Host.HostID == hostId);

			// If no trace row matches, the selection stays as it is. If a match is not among Rows,
			// the dictionary lookup throws KeyNotFoundException.
			if (targetTrace != null)
			{
				GridRowView rowView = rowToViewMap[targetTrace];
				int indexOfGridRow = GridTableView()
					.Rows.IndexOf(rowView);
				GridTableView()
					.SelectRow(indexOfGridRow, false);
			}
		}

		/// <summary>
		/// Passes the milliseconds to the session's Advance.
		/// </summary>
		private void HandleViewRequest(long milliseconds)
		{
			((Events.SessionBase)ViewModel).Advance(milliseconds);
		}

		/// <summary>
		/// Updates the grid rows on the main thread, then copies each row's Index to its tracker.
		/// </summary>
		private void HandleViewRequest(int traceId, Dictionary<int, Events.RouteHostEntry> rows, float minimumY, bool clearTalkerState)
		{
			BeginInvokeOnMainThread(() =>
			{
				GridTableView()
					.UpdateRows(
						traceId,
						rows,
						minimumY
					);
				foreach (KeyValuePair<int, Events.RouteHostEntry> pair in rows)
				{
					// Hosts without a tracker in the session state are skipped.
					Events.HostLatencyTracker currentItem =
						((Events.SessionBase)ViewModel).GetSessionState()
							.Find(
								pair.Value.Host
							);
					// Writes the position only when it differs, so unchanged trackers are left
					// alone.
					if (currentItem != null
						&& currentItem.GetPosition()
						!= pair.Value.Index)
					{
						currentItem.SetPosition(
							pair.Value.Index
						);
					}
				}
			});
		}

		/// <summary>
		/// Posts the action to the main thread as it is. The time span does not delay it.
		/// </summary>
		private void HandleViewRequest(Action action, TimeSpan timeSpan)
		{
			BeginInvokeOnMainThread(action);
		}

		/// <summary>
		/// Chooses the configuration in steps: the session's name, then the server default if the
		/// name is empty.
		/// </summary>
		public override void ReloadSettings()
		{
			string id = ((Events.SessionBase)ViewModel).GetName();
			if (string.IsNullOrEmpty(id))
			{
				id = AppDelegate.PingServer()
					.GetDefaultConfigID();
			}

			ClientConfiguration settings = AppDelegate.SettingsStore()
				.GetClientConfiguration(id);
			// A name with no stored configuration falls back to the default ID, and the session is
			// renamed to match. Example: a session named after a deleted configuration takes the
			// default's ID and display settings.
			if (settings == null)
			{
				id = AppDelegate.PingServer()
					.GetDefaultConfigID();
				settings = AppDelegate.SettingsStore()
					.GetClientConfiguration(id);
				((Events.SessionBase)ViewModel).SetName(id);
			}

			// If even the default is missing, an exception is thrown and caught at once so the
			// reporter can show it. Nothing is reloaded in that case.
			if (settings == null)
			{
				try
				{
					throw new Exception(StringTable.GetString722() + id);
				}
				catch (Exception ex)
				{
					ExceptionReporter.Current
						.ShowExceptionDialog(ex);
				}

				return;
			}

			// CopyFrom changes the DisplayOptions object in place; this is the object
			// InitializeViewModel handed to the view model.
			DisplayOptions.CopyFrom(settings.DisplaySettings);

			RefreshAll();

			UpdateWindowTitle();
		}

		/// <summary>
		/// Creates the session with the app-wide services and this window's DisplayOptions. It
		/// seeds the timer from the display options and subscribes the handlers that OnClosed later
		/// removes.
		/// </summary>
		private void InitializeViewModel()
		{
			this.ViewModel = new Annotations.CollectorSession(
				AppDelegate.PingServer(),
				AppDelegate.LicenseService(),
				DisplayOptions,
				AppDelegate.GeneralSettings(),
				AppDelegate.SummaryGrid(),
				HandleViewRequest);

			ViewModel.GetViewModel().Interval = TimeSpan.FromMilliseconds(50);

			((Events.SessionBase)ViewModel).Timer.Mode = TimeGraphMode.Absolute;
			((Events.SessionBase)ViewModel).Timer.Span = DisplayOptions.FocusPeriod;
			((Events.SessionBase)ViewModel).Timer.Tolerance = DisplayOptions.GraphPeriod;
			((Events.SessionBase)ViewModel).Timer.ResolvedChanged += TimeGraphViewChanged;
			((Events.SessionBase)ViewModel).Timer.AnchorChanged += FocusPeriodViewChanged;

			ViewModel.StatusChanged += OnCollectorStatusChanged;
			ViewModel.TraceIntervalChanged += OnTraceIntervalChanged;
			// Removing the handler before adding it keeps OnPersistenceModeChanged from being
			// attached twice to the same view model.
			ViewModel.SessionPersistenceModeChanged -= OnPersistenceModeChanged;
			ViewModel.SessionPersistenceModeChanged += OnPersistenceModeChanged;
			ViewModel.ConfigurationChanged += LocalConfigurationChangedHandler;
			ViewModel.TargetHostChanged += OnTargetHostChanged;

			((Events.SessionBase)ViewModel).Timer.ModeChanged += TimeGraphChangedHandler;
			((Events.SessionBase)ViewModel).GetSessionState()
				.OnTrace += OnTimeGraphCollectionChanged;

			((Events.SessionBase)ViewModel).SetInterval(AppDelegate.PlatformConfig().DefaultTraceInterval);

			// The initial slider setup waits for a later turn of the main thread.
			// ViewModelInitialUpdatingUI still checks for a missing slider view.
			BeginInvokeOnMainThread(ViewModelInitialUpdatingUI);
		}

		private void OnTimeGraphCollectionChanged(Events.RegistryEventArgs args)
		{
			UpdateTimeSliderVisibility();
		}

		/// <summary>
		/// Hides the slider when there are no time graphs.
		/// </summary>
		private void UpdateTimeSliderVisibility()
		{
			if (((Events.SessionBase)ViewModel).GetSessionState()
				.GetAll().Any())
			{
				bool isProMode = AccountLinks.A(AppDelegate.CurrentLicense()
					.EffectiveMode);
				bool alreadyHidden = Window.ContentView.TimeSliderView.Hidden;

				// The start of the view is Reference, or the current time when Reference is unset.
				DateTime viewingStartTime = base.SessionOptions()
					.Reference != DateTime.MinValue
					? base.SessionOptions()
					.Reference
					: DateTime.UtcNow;

				// The start is pulled back by 21% of the tolerance.
				long divisorVal = (long) (base.SessionOptions()
					.Tolerance
					.Ticks * .21f);

				// Hides the slider if either end is unset, if isProMode is true, or if the shifted
				// span is shorter than one tolerance. Example: tolerance 10 min, start 12:00 and
				// ResolvedEnd 12:07 give 7 + 2.1 = 9.1 min, which is under 10, so the slider is
				// hidden.
				if (base.SessionOptions()
					.ResolvedEnd == DateTime.MinValue
					|| base.SessionOptions()
					.Reference == DateTime.MinValue)
				{
					Window.ContentView.TimeSliderView.Hidden = true;
				}
				else
				{
					// If moving the start back leaves DateTime's range, the slider is hidden.
					try
					{
						Window.ContentView.TimeSliderView.Hidden = (base.SessionOptions()
					.ResolvedEnd - viewingStartTime.AddTicks(-divisorVal)) < base.SessionOptions()
					.Tolerance
							|| isProMode;
					}
					catch (ArgumentOutOfRangeException)
					{
						Window.ContentView.TimeSliderView.Hidden = true;
					}
				}

				// Graphs are laid out again only when visibility actually changed.
				if (alreadyHidden != Window.ContentView.TimeSliderView.Hidden)
				{
					Window.ContentViewController.StatusBarModel()
						.LayoutGraphs();
				}
			}
			else
			{
				// With no time graphs the slider is always hidden.
				Window.ContentView.TimeSliderView.Hidden = true;
			}
		}

		private void FocusPeriodViewChanged()
		{
			BeginInvokeOnMainThread(FocusPeriodChanged);
		}

		private void OnTargetHostChanged(ITargetHostChangedArgs e)
		{
			BeginInvokeOnMainThread(UpdateTargetHostValue);
		}

		/// <summary>
		/// Uses the preferred name alone, or with the configuration name in parentheses when that
		/// setting is on and the license is pro. Example: "gateway (Default)". Without a collector
		/// a fixed string is used.
		/// </summary>
		private void UpdateWindowTitle()
		{
			if (ViewModel.HasCollector)
			{
				if (((Events.SessionBase)ViewModel).GetGeneralSettings()
						.IncludeSettingsNameInTargetDesc
					&& AppDelegate.CurrentLicense()
						.IsProMode())
				{
					Window.Title =
						$"{ViewModel.GetGeneralSettings().PreferredName} ({ViewModel.ReadConfigurationName()})";
				}
				else
				{
					Window.Title = ViewModel.GetGeneralSettings()
						.PreferredName;
				}
			}
			else
			{
				Window.Title = StringTable.GetString724();
			}
		}

		/// <summary>
		/// Takes a snapshot of window and graph state for saving. It returns null with no
		/// collector, for a session that isn't persisted, or on any exception; ignorable ones are
		/// silent and others first show a dialog.
		/// </summary>
		public TraceWindowDetails ContentView()
		{
			try
			{
				// Reading View makes AppKit load the content view before its sizes are read.
				_ = Window.ContentViewController.View;

				if (!ViewModel.HasCollector)
				{
					return null;
				}

				if (!ViewModel.IsPersisted())
				{
					return null;
				}

				TraceWindowDetails details = new TraceWindowDetails();
				details.SplitterBarLocation = Window.ContentView.TimeGraphSplitterSize;
				details.WindowPosition = RectExtensions.ToSeldevelRect(Window.Frame);
				AppDelegate.EnsureMinimumSize(
					details.WindowPosition
				);
				details.SessionID = ViewModel.GetSessionId();

				details.ColumnDisplayStates = GridTableView()
					.GetColumnDisplayStates();

				details.TimeGraphHostIDs = base.TargetService()
					.GetAll()
					.Select(
						r => r.GetHost2()
							.HostID
					)
					.ToList();

				details.TimeGraphViewPeriod = base.SessionOptions()
					.Tolerance;

				// FocusPeriod holds the mode: -1 for Absolute, -2 for Relative, otherwise the span
				// in milliseconds (5 minutes gives 300000). RestoreWindowDetails reads the same
				// values back.
				if (base.SessionOptions()
					.Mode == TimeGraphMode.Absolute)
				{
					details.FocusPeriod = -1;
				}
				else if (base.SessionOptions()
					.Mode == TimeGraphMode.Relative)
				{
					details.FocusPeriod = -2;
				}
				else
				{
					details.FocusPeriod = base.SessionOptions()
						.Span
						.TotalMilliseconds;
				}

				return details;
			}
            catch (Exception ex) when (ErrorReporting.ExceptionExtensions.IsIgnorableException(ex))
			{
				return null;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Current
					.ShowExceptionDialog(ex);
				return null;
			}
		}

		/// <summary>
		/// Removes every handler added by the constructor and InitializeViewModel. It may detach
		/// the collector, and it clears the slider target before the base close.
		/// </summary>
		protected override void OnClosed()
		{
			base.ControlPanel()
				.PersistenceSelector
				.Menu
				.KeepItem()
				.Activated -= KeepHistoryOnlyMenuItem_Activated;
			base.ControlPanel()
				.PersistenceSelector
				.Menu
				.DiscardOnCloseItem()
				.Activated -= ClearHistoryMenuItem_Activated;
			base.ControlPanel()
				.PersistenceSelector
				.Menu
				.CloseItem()
				.Activated -= CloseTabMenuItem_Activated;
			base.ControlPanel()
				.PersistenceSelector
				.Menu
				.HideTargetItem()
				.Activated -= DiscardAndCloseMenuItem_Activated;
			base.ControlPanel()
				.PersistenceSelector
				.View
				.RemoveDoubleClickHandler(OnViewActivated);

			ViewModel.UINotice -= ShowTimestampedNotice;

			ViewModel.GetViewModel().StatsChanged -= HandleViewRequest;
			ViewModel2()
				.RemoveGraphSelected(HandleViewRequest);
			AppDelegate.PingServer()
				.MagnetoSentinelOnlineStatusChanged -= SidekickOnlineStatusChanged;

			((Events.SessionBase)ViewModel).Timer.ResolvedChanged -= TimeGraphViewChanged;
			((Events.SessionBase)ViewModel).Timer.AnchorChanged -= FocusPeriodViewChanged;
			ViewModel.StatusChanged -= OnCollectorStatusChanged;
			ViewModel.TraceIntervalChanged -= OnTraceIntervalChanged;
			ViewModel.SessionPersistenceModeChanged -= OnPersistenceModeChanged;
			ViewModel.ConfigurationChanged -= LocalConfigurationChangedHandler;
			ViewModel.TargetHostChanged -= OnTargetHostChanged;
			((Events.SessionBase)ViewModel).Timer.ModeChanged -= TimeGraphChangedHandler;
			((Events.SessionBase)ViewModel).GetSessionState()
				.OnTrace -= OnTimeGraphCollectionChanged;

			// Detaching is only considered for a paused or running collector whose session is
			// persisted locally.
			try
			{
				CollectorStatus status = ViewModel.GetElapsed();
				if (status == CollectorStatus.Paused
					|| status == CollectorStatus.Running)
				{
					SessionPersistenceMode? persistenceMode = ViewModel.GetPersistedMode();
					if (persistenceMode == SessionPersistenceMode.PersistLocally)
					{
						// Detaches unless ad hoc sessions are set to close automatically and the
						// license is free mode.
						if (!AppDelegate.ShouldCloseAdHocSessions()
							|| !AppDelegate.CurrentLicense()
								.IsFreeMode())
						{
							Session();
						}
					}
				}
			}
			catch (Exception e)
			{
				ExceptionReporter.Current
					.ShowExceptionDialog(e);
			}

			// With Target cleared, the slider no longer sends actions to this closed controller.
			Window.ContentView.TimeSliderView.Slider
				.Target = null;
			base.OnClosed();
		}

		/// <summary>
		/// After the base handling, renames the session to the configuration whose ID equals the
		/// label's secondary text. Unknown IDs leave the name unchanged.
		/// </summary>
		protected override void OnIntervalChanged(PromptLabels labels)
		{
			base.OnIntervalChanged(labels);
			IBaseConfiguration configuration = ((IPingServerSettings)AppDelegate.PingServer())
				.GetConfigurations()
				.FirstOrDefault(config => config.ID == labels.GetSecondaryText());
			if (configuration != null)
			{
				((Events.SessionBase)ViewModel).SetName(configuration.ID);
			}
		}

		/// <summary>
		/// Adds a rule to the base check.
		/// </summary>
		protected override bool CanRunTrace(IHost host)
		{
			if (!base.CanRunTrace(host))
			{
				return false;
			}

			// A free-mode license allows only the host that IsSameHost accepts.
			if (AppDelegate.CurrentLicense()
					.IsFreeMode()
				&& !ViewModel.IsSameHost(host))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Pauses a running collector and records that it did, so ControlPanel() can resume it.
		/// </summary>
		public void TitlebarAccessory()
		{
			if (ViewModel.IsRunning2)
			{
				restoreTalkerViewOnActiveAgain = true;
				ViewModel.PauseCollector();
			}
		}

		/// <summary>
		/// Resumes only a collector that TitlebarAccessory paused. A collector that was not running
		/// at that time stays as it was.
		/// </summary>
		public void ControlPanel()
		{
			if (restoreTalkerViewOnActiveAgain)
			{
				restoreTalkerViewOnActiveAgain = false;
				ViewModel.StartCollector();
			}
		}

		/// <summary>
		/// Works as a toggle. A running collector is paused; otherwise the trimmed IntervalInput
		/// text is opened as a new trace.
		/// </summary>
		protected override void OnRefresh()
		{
			if (ViewModel.IsRunning2)
			{
				ViewModel.PauseCollector();
				return;
			}

			string url = base.ControlPanel()
				.IntervalInput
				.GetText()
				.Trim();

			ScanCommandRunner.A(
				OpenTraceTargetAsync(url, true),
				ExceptionReporter.Current.ShowExceptionDialog
			);
		}

		/// <summary>
		/// Blank or whitespace targets are ignored.
		/// </summary>
		protected override void OnTargetChanged(string url)
		{
			if (String.IsNullOrWhiteSpace(url))
			{
				return;
			}

			ScanCommandRunner.A(
				OpenTraceTargetAsync(url, true),
				ExceptionReporter.Current.ShowExceptionDialog
			);
		}

		/// <summary>
		/// Opens the address as a trace target. ip must not be null, because ToString is called on
		/// it.
		/// </summary>
		public void OpenIPAddress(
			IPAddress ip,
			long? traceId = null
		)
		{
			string target = ip.ToString();
			// An empty address text closes the window with an error only when a traceId was given;
			// otherwise it returns quietly.
			if (string.IsNullOrEmpty(target))
			{
				if (traceId.HasValue)
				{
					ExceptionReporter.Current
						.ShowExceptionDialog(new Exception(StringTable.GetString725()));
					Close();
				}

				return;
			}

			ScanCommandRunner.A(
				OpenTraceTargetAsync(ip.ToString(), true),
				ExceptionReporter.Current.ShowExceptionDialog
			);
		}

		/// <summary>
		/// Starts tracing the given target, reusing the running sentinel trace when it already traces it.
		/// </summary>
		/// <param name="url">The target to trace.</param>
		/// <param name="createNew">Whether an already running trace of the same target may be reused.</param>
		public async Task OpenTraceTargetAsync(
			string url,
			bool createNew = true
		)
		{
			TraceTargetResolver resolver = new TraceTargetResolver();
			resolver.Owner = this;
			resolver.TargetText = url;
			// An invalid license stops here, before the target is parsed.
			if (!AppDelegate.CurrentLicense()
				.IsValid())
			{
				return;
			}

			// The resolver's SentinelId comes from the session's GetElapsed, the same value read
			// into sentinelId below.
			resolver.SentinelId = ((Events.SessionBase)ViewModel).GetElapsed();

			try
			{
				resolver.Target = Caching.TargetResolver.A(resolver.TargetText, false);
				// If a collector already exists for the same resolved target and is not running,
				// ResolveSentinelAsync handles it and no new trace is created. This happens only
				// when createNew is true.
				if (createNew
					&& ViewModel.HasCollector
					&& ViewModel.GetOriginalTarget() == resolver.Target.F()
					&& ViewModel.GetCollector()
						.GetStatus() != CollectorStatus.Running)
				{
					await resolver.ResolveSentinelAsync()
						.ConfigureAwait(false);

					return;
				}
			}
			catch (Events.AddressResolutionException e)
			{
				// Targets that cannot be parsed show a warning sheet and stop here.
				await AlertDialog.ShowSheetWithInfoAsync(
					Window,
					Strings.InvalidTraceTarget,
					e.Message,
					NSAlertStyle.Warning
				);
				return;
			}

			long sentinelId = ((Events.SessionBase)ViewModel).GetElapsed();
			IPAddress rTTarget = null;
			try
			{
				// Skips local resolution when HandleDefaultConfig is true and sentinelId is
				// positive, or when the target is a sidekick name. In those cases rTTarget stays
				// null.
				if (!(AppDelegate.Instance()
						.HandleDefaultConfig()
					&& (!AppDelegate.Instance()
						    .HandleDefaultConfig()
						|| sentinelId > 0L)
					|| SidekickSpecialNameLookupOptions
						.IsSidekickTarget(resolver.Target.b())))
				{
					rTTarget = await ResolveAddressAsync(resolver.Target);
				}

				string newCollectorID = string.Empty;
				// Without default-config handling, the current collector is detached first. Both
				// branches then create the trace with the same arguments.
				if (!AppDelegate.Instance()
						.HandleDefaultConfig())
				{
					Session();
					newCollectorID =
						await AppDelegate.PingServer()
							.CreateNewTraceAsync(
								resolver.TargetText,
								rTTarget,
								resolver.Target.b(),
								((Events.SessionBase)ViewModel).GetName(),
								((Events.SessionBase)ViewModel).GetInterval(),
								null,
								true
							);
				}
				else
				{
					// A running collector is replaced only if ConfirmAgentStop agrees. Declining
					// returns with nothing changed.
					if (ViewModel.GetCollector() != null
						&& ViewModel.GetCollector()
							.GetStatus() == CollectorStatus.Running
						&& !AppDelegate.Instance()
							.ConfirmAgentStop())
					{
						return;
					}

					newCollectorID =
						await AppDelegate.PingServer()
							.CreateNewTraceAsync(
								resolver.TargetText,
								rTTarget,
								resolver.Target.b(),
								((Events.SessionBase)ViewModel).GetName(),
								((Events.SessionBase)ViewModel).GetInterval(),
								null,
								true
							);
				}

				ICollector newCollector =
					await AppDelegate.PingServer()
						.GetCollectorByIDAsync(
							newCollectorID
						);

				// Releases any collector still attached before the new one is applied.
				if (ViewModel.HasCollector)
				{
					ViewModel.DetachCollector(true);
				}

				ApplyCollector(newCollector);
				ViewModel.RefreshHostRecord();
			}
			catch (Events.AddressResolutionException e)
			{
				await AlertDialog.ShowSheetWithInfoAsync(
					Window,
					Strings.InvalidTraceTarget,
					e.Message,
					NSAlertStyle.Warning
				);
			}
		}

		/// <summary>
		/// Detaches the collector and clears the timer's times. It runs before any collector is
		/// loaded or replaced.
		/// </summary>
		public void Session()
		{
			ViewModel.DetachCollector(true);
			((Events.SessionBase)ViewModel).Timer.ClearTimes();
		}

		/// <summary>
		/// Attaches the collector before ReloadSettings so the settings and title read the new
		/// session.
		/// </summary>
		private void ApplyCollector(ICollector collector)
		{
			ViewModel.AttachAndStart(collector);
			ReloadSettings();
			// Only with default-config handling is the collector's HubSentinelID passed to
			// SetTraceInterval.
			if (AppDelegate.Instance()
				.HandleDefaultConfig())
			{
				SetTraceInterval(collector.HubSentinelID);
			}

			// Raises a status event with the current status so the control panel updates without
			// waiting for the collector.
			if (ViewModel.GetCollector() != null)
			{
				CollectorStatus status = ViewModel.GetCollector()
					.GetStatus();
				OnCollectorStatusChanged(new CollectorStatusEventArgs
				{
					NewStatus = status,
					CollectorID = ViewModel.GetCollector().CollectorID
				});
			}

			// Refreshes the dropdowns now that the collector has changed.
			DeactivateContent();
		}

		/// <summary>
		/// Reverses ContentView. The frame is first held to the minimum size.
		/// </summary>
		public void RestoreWindowDetails(TraceWindowDetails details)
		{
			CGRect frame = RectExtensions.ToCGRect(AppDelegate.EnsureMinimumSize(details.WindowPosition));
			Window.SetFrame(frame, true);
			Window.ContentView.HiddenTimeGraphSplitterSize = details.SplitterBarLocation;
			GridTableView()
				.ApplyColumnDisplayStates(details.ColumnDisplayStates);

			// A positive FocusPeriod means Anchored with that many milliseconds, -1 means
			// Absolute, and -2 means Relative. Zero or other negative values leave the mode
			// unchanged.
			if (details.FocusPeriod > 0d)
			{
				TimeSpan focusPeriod = TimeSpan.FromMilliseconds(details.FocusPeriod);
				base.SessionOptions()
					.Mode = TimeGraphMode.Anchored;
				base.SessionOptions()
					.Span = focusPeriod;
			}
			else if (details.FocusPeriod == -1d)
			{
				base.SessionOptions()
					.Mode = TimeGraphMode.Absolute;
			}
			else if (details.FocusPeriod == -2d)
			{
				base.SessionOptions()
					.Mode = TimeGraphMode.Relative;
			}

			// The saved graph period is restored only when it is non-zero and the license is not
			// free mode.
			if (details.TimeGraphViewPeriod != default(TimeSpan)
				&& !AppDelegate.CurrentLicense()
					.IsFreeMode())
			{
				base.SessionOptions()
					.Tolerance = details.TimeGraphViewPeriod;
			}

			// TimeGraphHostIDs must not be null. Hosts the view model no longer knows are skipped.
			foreach (int hostId in details.TimeGraphHostIDs)
			{
				IHost host = ViewModel.GetHostById(hostId);
				if (host != null)
				{
					base.TargetService()
						.GetTracker(host, ViewModel.GetCollectorId());
				}
			}
		}

		/// <summary>
		/// Clears the current collector and timer before applying the new collector.
		/// </summary>
		public void OnCollectorStarted(ICollector collector)
		{
			Session();
			ApplyCollector(collector);
		}

		/// <summary>
		/// Copies the view model's text report to the general pasteboard.
		/// </summary>
		public override void ActivateContent()
		{
			string content = ViewModel.GetViewModel().BuildReport((List<List<string>>)null);
			PasteboardHelper.SetPasteboardString(
				NSPasteboard.GeneralPasteboard,
				content
			);
		}

		private void OnCollectorStatusChanged(
			ICollectorStatusEventArgs args
		)
		{
			BeginInvokeOnMainThread(() =>
			{
				// A closed collector closes the window, and nothing else is refreshed.
				if (args.NewStatus == CollectorStatus.Closed)
				{
					Close();
					return;
				}

				// The client dropdown popup shows only when connected and the status is Paused.
				if (AppDelegate.Instance()
					.HandleDefaultConfig())
				{
					base.ControlPanel()
						?.ClientDropdown
						?.SetPopupVisible(
							AppDelegate.Instance()
								.IsMagnetoConnected()
							&& args.NewStatus == CollectorStatus.Paused
						);
				}

				UpdateWindowTitle();

				// The alias is IsRunning as text, or empty when it is null.
				string traceDescriptionAlias = ViewModel.IsRunning == null
					? string.Empty
					: ViewModel.IsRunning
						.ToString();
				base.ControlPanel()
					.SetCaption(
						ViewModel.GetOriginalTarget() ?? string.Empty,
						traceDescriptionAlias
					);

				base.ControlPanel()
					.ApplyIconTheme(
						args.NewStatus == CollectorStatus.Running
					);
				// The new-target, reset and close items are enabled again for every status except
				// Closed.
				base.ControlPanel()
					.StateWatcher
					.Menu.GetNewTargetItem()
					.Enabled = true;
				base.ControlPanel()
					.StateWatcher
					.Menu.GetResetItem()
					.Enabled = true;
				base.ControlPanel()
					.StateWatcher
					.Menu.GetCloseItem()
					.Enabled = true;
				base.ControlPanel()
					.ApplyInterval(((Events.SessionBase)ViewModel).GetInterval());
				base.ApplyClientConfiguration();

				//Track recent targets once the trace is established.
				if (args.NewStatus == CollectorStatus.Running)
				{
					base.AddTargetToHistory(
						Caching.TargetResolver.A(
							ViewModel.GetOriginalTarget(),
							false
						)
					);
				}
			});
		}

		/// <summary>
		/// Each handler below posts its UI work to the main thread, because these events may be
		/// raised elsewhere.
		/// </summary>
		private void OnPersistenceModeChanged(SessionPersistenceMode sessionMode)
		{
			BeginInvokeOnMainThread(() =>
			{
				base.ControlPanel()
					.PersistenceMode = sessionMode;
			});
		}

		private void TimeGraphChangedHandler()
		{
			BeginInvokeOnMainThread(ApplyTimeGraphChange);
		}

		private void LocalConfigurationChangedHandler(IConfigurationChangedArgs e)
		{
			BeginInvokeOnMainThread(OnDisplaySettingsChanged);
		}

		private void OnTraceIntervalChanged(ITraceIntervalChangedArgs e)
		{
			BeginInvokeOnMainThread(() =>
			{
				base.ControlPanel()
					.ApplyInterval(e.Interval);
			});
		}

		private void TimeGraphViewChanged()
		{
			BeginInvokeOnMainThread(UpdateRoundTripText);
		}

		public override string GetWindowTitle()
		{
			return ViewModel.GetGeneralSettings()
				.PreferredName;
		}

		/// <summary>
		/// Supplies the grid's GetTargetHost delegate from the view model's GetGeneralSettings.
		/// </summary>
		private IHost GetTargetHost()
		{
			return ViewModel.GetGeneralSettings();
		}

		#endregion

		#region UI Updates

		/// <summary>
		/// Sets the initial slider range. It returns early if the slider view is not loaded.
		/// </summary>
		private void ViewModelInitialUpdatingUI()
		{
			if (Window.ContentView?.TimeSliderView == null)
			{
				return;
			}

			// With data, the range is the data range. The thumb and max sit at the end, and the
			// min is the start plus one tolerance. Example: data 10:00–11:00 with a 15-min
			// tolerance gives a min of 10:15.
			if (ViewModel.IsRunning2)
			{
				IDateTimeRange rangeForPresentingTrace =
					ViewModel.GetDataRange();

				Window.ContentView.TimeSliderView.Slider
					.MaxValue = rangeForPresentingTrace.End.ToUnixTime();
				// UpdateView is cleared around this write so that OnSearchFieldChanged does not
				// realign the graphs.
				Window.ContentView.TimeSliderView.Slider
						.UpdateView =
					false;
				Window.ContentView.TimeSliderView.Slider
						.DoubleValue =
					rangeForPresentingTrace.End.ToUnixTime();
				Window.ContentView.TimeSliderView.Slider
						.UpdateView =
					true;
				Window.ContentView.TimeSliderView.Slider
					.MinValue = rangeForPresentingTrace.Start.AddMilliseconds(
						base.SessionOptions()
					.Tolerance
							.TotalMilliseconds
					)
						.ToUnixTime();
			}
			else
			{
				// Without data, the range is 0 to now and the thumb sits at now.
				Window.ContentView.TimeSliderView.Slider
					.MaxValue = DateTime.UtcNow.ToUnixTime();
				Window.ContentView.TimeSliderView.Slider
						.UpdateView =
					false;
				Window.ContentView.TimeSliderView.Slider
						.DoubleValue =
					Window.ContentView.TimeSliderView.Slider
						.MaxValue;
				Window.ContentView.TimeSliderView.Slider
						.UpdateView =
					true;
				Window.ContentView.TimeSliderView.Slider
					.MinValue = 0;
			}
		}

		/// <summary>
		/// Moves the slider range to the timer's current view.
		/// </summary>
		private void FocusPeriodChanged()
		{
			DateTime viewStart = base.SessionOptions()
					.Reference != DateTime.MinValue
				? base.SessionOptions()
					.Reference
				: DateTime.UtcNow;

			// Max is AnchorTime, or now when it is unset.
			DateTime viewEnd = base.SessionOptions()
					.AnchorTime != DateTime.MinValue
				? base.SessionOptions()
					.AnchorTime
				: DateTime.UtcNow;

			Window.ContentView.TimeSliderView.Slider
				.MaxValue = viewEnd.ToUnixTime();

			// Min is Reference minus 20% of the tolerance plus one tolerance, which is Reference
			// plus 80%. Example: a 10-min tolerance gives Reference plus 8 min. An out-of-range
			// result falls back to Reference.
			long divisorVal;
			divisorVal = (long) (base.SessionOptions()
					.Tolerance
				.Ticks
				* .2f);
			try
			{
				Window.ContentView.TimeSliderView.Slider
						.MinValue =
					viewStart.AddTicks(-divisorVal)
						.AddMilliseconds(
							base.SessionOptions()
					.Tolerance
								.TotalMilliseconds
						)
						.ToUnixTime();
			}
			catch (ArgumentOutOfRangeException)
			{
				Window.ContentView.TimeSliderView.Slider
						.MinValue =
					viewStart.ToUnixTime();
			}

			// The thumb moves to ResolvedEnd only when no reset is pending. ResetPending is
			// cleared below in either case.
			if (Window.ContentView.TimeSliderView.Slider
					.ResetPending
				== false)
			{
				Window.ContentView.TimeSliderView.Slider
						.UpdateView =
					false;
				Window.ContentView.TimeSliderView.Slider
						.DoubleValue =
					base.SessionOptions()
					.ResolvedEnd
						.ToUnixTime();
				Window.ContentView.TimeSliderView.Slider
						.UpdateView =
					true;
			}

			UpdateTimeSliderVisibility();
			Window.ContentView.TimeSliderView.Slider
					.ResetPending =
				false;
		}

		/// <summary>
		/// Updates the caption and the address on the target-host row and the round-trip row.
		/// Either row may be missing or have no data.
		/// </summary>
		private void UpdateTargetHostValue()
		{
			string traceDescriptionAlias = ViewModel.IsRunning == null
				? string.Empty
				: ViewModel.IsRunning
					.ToString();

			base.ControlPanel()
				.SetCaption(
					ViewModel.GetOriginalTarget() ?? string.Empty,
					traceDescriptionAlias
				);

			GridRowView targetHostRow = GridTableView()
				.GetTargetHostRow();
			if (targetHostRow?.GetRowData() != null)
			{
				targetHostRow.GetRowData()
					.Address = ViewModel.IsRunning;
				targetHostRow.GetIkColumn()
					?.UpdateRow(
						targetHostRow.GetRowData()
					);
			}

			ColumnGridView roundTripRow = GridTableView()
				.GetRoundTripRow();
			if (roundTripRow?.GetRowData() != null)
			{
				roundTripRow.GetRowData()
					.Address = ViewModel.IsRunning;
				roundTripRow.UpdateRow(roundTripRow.GetRowData());
			}
		}

		/// <summary>
		/// Stops if the time graph cannot be shown.
		/// </summary>
		private void ApplyTimeGraphChange()
		{
			if (!CanDisplayTimeGraph(ViewModel.GetGeneralSettings(), ViewModel.GetCollectorId()))
			{
				return;
			}

			// Free mode forces Absolute mode and shows the history analysis prompt.
			if (AppDelegate.LicenseService()
				.GetCurrent()
				.IsFreeMode())
			{
				((Events.SessionBase)ViewModel).Timer.Mode = TimeGraphMode.Absolute;
				ShowHistoryAnalysisNag();
			}

			// Anchored mode pins the thumb to MaxValue.
			if (base.SessionOptions()
					.Mode == TimeGraphMode.Anchored)
			{
				Window.ContentView.TimeSliderView.Slider
						.DoubleValue =
					Window.ContentView.TimeSliderView.Slider
						.MaxValue;
			}
		}

		/// <summary>
		/// Applies the base client configuration and then this window's settings.
		/// </summary>
		private void OnDisplaySettingsChanged()
		{
			base.ApplyClientConfiguration();
			ReloadSettings();
		}

		/// <summary>
		/// Shows the timer's range, formatted against the first start time, in the round-trip row.
		/// GetRoundTripRow must not be null here.
		/// </summary>
		private void UpdateRoundTripText()
		{
			GridTableView()
				.GetRoundTripRow()
				.SetCenteredText(base.SessionOptions()
					.FormatRange(ViewModel.GetFirstStartedAt()));
		}

		#endregion

        private sealed partial class TraceTargetResolver
        {
            /// <summary>
            /// Parsed from TargetText in OpenTraceTargetAsync and compared with the collector's
            /// original target.
            /// </summary>
            public Caching.TargetResolver Target;

            public TraceWindowController Owner;

            /// <summary>
            /// Filled from the session's GetElapsed. MatchesSentinelId compares it with a
            /// sentinel's ID.
            /// </summary>
            public long SentinelId;

            public string TargetText;

            internal bool MatchesSentinelId(IClientSentinelInfo sentinel)
            {
                return sentinel.ID == SentinelId;
            }
        }
    }
}
