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
using d;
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
using TimeGraphMode = a.AppContext.TimeGraphMode;

namespace Menus
{
	/// <summary>
	/// Provides common functionality for a traced target window.
	/// </summary>
	public partial class TraceWindowController : TraceWindowController2
	{
		#region Private Members

		private TraceMenu _DrawerManager;

		private bool restoreTalkerViewOnActiveAgain;

		#endregion

		#region Public Members

		/// <summary>
		/// The window's view model, <see cref="SupportTicketModel" />
		/// </summary>
		[Obfuscation(Exclude = true)]
		public SupportTicketModel ViewModel
		{
			get => (SupportTicketModel)base.Session();
			set => SetSession(value);
		}
        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        public TraceWindowController()
		{
			InitializeViewModel();

			Initialize(GridType.SingleTarget);
			Window.ContentView.TimeSliderView.Slider
				.Target = this;
			Window.ContentView.TimeSliderView.Slider
				.Action = new ObjCRuntime.Selector("valueChanged:");

			GridTableView()
				.IsTargetHost = ViewModel.a;
			GridTableView()
				.GetTargetHost = GetTargetHost;

			_DrawerManager = new TraceMenu(
				new ItemListProvider(GridTableView()
					.GetSelectedTableRows),
				base.TargetService()
			);

			GridTableView()
				.SetRowContextMenu(_DrawerManager);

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

			ViewModel.A(ShowTimestampedNotice);

			ViewModel.A(HandleViewRequest);
			base.TargetService()
				.A(HandleViewRequest);
			ViewModel2()
				.AddGraphSelected(HandleViewRequest);

			AppDelegate.PingServer()
				.MagnetoSentinelOnlineStatusChanged += SidekickOnlineStatusChanged;
		}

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

			if (slider.UpdateView)
			{
				base.TargetService()
					.A((TimeGraphViewModel)null, position, base.SessionOptions()
						.E());
				base.SessionOptions()
					.A(Math.Abs(slider.MaxValue - slider.DoubleValue)
						< ((TraceViewModel)ViewModel).a()
							.TotalMilliseconds * 2d);
			}
		}

		private void SidekickOnlineStatusChanged(IMagnetoSentinelOnlineStatusChangedArgs args)
		{
			if (args.SentinelUniqueID != ViewModel?.I()?.c())
			{
				return;
			}

			BeginInvokeOnMainThread(() =>
			{
				if (!args.IsOnline)
				{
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

		public override void DeactivateContent()
		{
			if (base.ControlPanel()?.d() == null
				|| !AppDelegate.Instance()
					.HandleDefaultConfig())
			{
				return;
			}

			SupportTicketModel viewModel = ViewModel;
			bool isTracing;
			if (viewModel == null)
			{
				isTracing = false;
			}
			else
			{
				CollectorStatus? status = viewModel.I()?.GetStatus();
				isTracing = status == CollectorStatus.Tracing;
			}

			if (isTracing)
			{
				base.ControlPanel()
					.d()
					.A(false);
				base.ControlPanel()
					.D()
					.A(AppDelegate.Instance()
						.IsMagnetoConnected());
				base.ControlPanel()
					.c()
					.A(AppDelegate.Instance()
						.IsMagnetoConnected());
				return;
			}

			base.ControlPanel()
				.d()
				.A(AppDelegate.Instance()
					.IsMagnetoConnected());
		}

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

		private void HandleViewRequest(string caption, int hostId)
		{
			Dictionary<TraceRow, GridRowView> rowToViewMap = GridTableView()
				.Rows
				.ToDictionary(
					r => r.GetRowData(),
					r => r
				);

			TraceRow targetTrace = GridTableView()
				.GetTraceGraphRows()
				.FirstOrDefault(vm => vm.A().HostID == hostId);

			if (targetTrace != null)
			{
				GridRowView rowView = rowToViewMap[targetTrace];
				int indexOfGridRow = GridTableView()
					.Rows.IndexOf(rowView);
				GridTableView()
					.SelectRow(indexOfGridRow, false);
			}
		}

		private void HandleViewRequest(long milliseconds)
		{
			((TraceViewModel)ViewModel).a(milliseconds);
		}

		private void HandleViewRequest(int traceId, Dictionary<int, TraceRow> rows, float minimumY, bool clearTalkerState)
		{
			BeginInvokeOnMainThread(() =>
			{
				GridTableView()
					.UpdateRows(
						traceId,
						rows,
						minimumY
					);
				foreach (KeyValuePair<int, TraceRow> pair in rows)
				{
					TimeGraphViewModel currentItem =
						((TraceViewModel)ViewModel).B()
							.A(
								pair.Value.A()
							);
					if (currentItem != null
						&& currentItem.e()
						!= pair.Value.a())
					{
						currentItem.A(
							pair.Value.a()
						);
					}
				}
			});
		}

		private void HandleViewRequest(Action action, TimeSpan timeSpan)
		{
			BeginInvokeOnMainThread(action);
		}

		public override void ReloadSettings()
		{
			string id = ((TraceViewModel)ViewModel).A();
			if (string.IsNullOrEmpty(id))
			{
				id = AppDelegate.PingServer()
					.GetDefaultConfigID();
			}

			ClientConfiguration settings = AppDelegate.SettingsStore()
				.GetClientConfiguration(id);
			if (settings == null)
			{
				id = AppDelegate.PingServer()
					.GetDefaultConfigID();
				settings = AppDelegate.SettingsStore()
					.GetClientConfiguration(id);
				((TraceViewModel)ViewModel).A(id);
			}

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

			DisplayOptions.CopyFrom(settings.DisplaySettings);

			RefreshAll();

			UpdateWindowTitle();
		}

		private void InitializeViewModel()
		{
			this.ViewModel = new SupportTicketModel(
				AppDelegate.PingServer(),
				AppDelegate.LicenseService(),
				DisplayOptions,
				AppDelegate.GeneralSettings(),
				AppDelegate.SummaryGrid(),
				HandleViewRequest);

			ViewModel.j()
				.A(TimeSpan.FromMilliseconds(50));

			((TraceViewModel)ViewModel).bA.a(TimeGraphMode.Resizing);
			((TraceViewModel)ViewModel).bA.a(DisplayOptions.FocusPeriod);
			((TraceViewModel)ViewModel).bA.A(DisplayOptions.GraphPeriod);
			((TraceViewModel)ViewModel).bA.E(TimeGraphViewChanged);
			((TraceViewModel)ViewModel).bA.D(FocusPeriodViewChanged);

			ViewModel.A(OnCollectorStatusChanged);
			ViewModel.j()
				.A(OnTraceIntervalChanged);
			ViewModel.a(OnPersistenceModeChanged);
			ViewModel.A(OnPersistenceModeChanged);
			ViewModel.A(LocalConfigurationChangedHandler);
			ViewModel.A(OnTargetHostChanged);

			((TraceViewModel)ViewModel).bA.A(TimeGraphChangedHandler);
			((TraceViewModel)ViewModel).B()
				.A(OnTimeGraphCollectionChanged);

			((TraceViewModel)ViewModel).A(AppDelegate.PlatformConfig().DefaultTraceInterval);

			BeginInvokeOnMainThread(ViewModelInitialUpdatingUI);
		}

		private void OnTimeGraphCollectionChanged(CollectionChangeArgs args)
		{
			UpdateTimeSliderVisibility();
		}

		private void UpdateTimeSliderVisibility()
		{
			if (((TraceViewModel)ViewModel).B()
				.g())
			{
				bool isProMode = AccountLinks.A(AppDelegate.CurrentLicense()
					.EffectiveMode);
				bool alreadyHidden = Window.ContentView.TimeSliderView.Hidden;

				DateTime viewingStartTime = base.SessionOptions()
					.c() != DateTime.MinValue
					? base.SessionOptions()
						.c()
					: DateTime.UtcNow;

				long divisorVal = (long) (base.SessionOptions()
					.E()
					.Ticks * .21f);

				if (base.SessionOptions()
					.d() == DateTime.MinValue
					|| base.SessionOptions()
						.c() == DateTime.MinValue)
				{
					Window.ContentView.TimeSliderView.Hidden = true;
				}
				else
				{
					try
					{
						Window.ContentView.TimeSliderView.Hidden = (base.SessionOptions()
							.d() - viewingStartTime.AddTicks(-divisorVal)) < base.SessionOptions()
							.E()
							|| isProMode;
					}
					catch (ArgumentOutOfRangeException)
					{
						Window.ContentView.TimeSliderView.Hidden = true;
					}
				}

				if (alreadyHidden != Window.ContentView.TimeSliderView.Hidden)
				{
					Window.ContentViewController.StatusBarModel()
						.C();
				}
			}
			else
			{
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

		private void UpdateWindowTitle()
		{
			if (ViewModel.f())
			{
				if (((TraceViewModel)ViewModel).c()
						.IncludeSettingsNameInTargetDesc
					&& AppDelegate.CurrentLicense()
						.IsProMode())
				{
					Window.Title =
						$"{ViewModel.c().PreferredName} ({ViewModel.e()})";
				}
				else
				{
					Window.Title = ViewModel.c()
						.PreferredName;
				}
			}
			else
			{
				Window.Title = StringTable.GetString724();
			}
		}

		public TraceWindowDetails ContentView()
		{
			try
			{
				Window.ContentViewController.d();

				if (!ViewModel.f())
				{
					return null;
				}

				if (!ViewModel.k())
				{
					return null;
				}

				TraceWindowDetails details = new TraceWindowDetails();
				details.SplitterBarLocation = Window.ContentView.TimeGraphSplitterSize;
				details.WindowPosition = RectExtensions.ToSeldevelRect(Window.Frame);
				AppDelegate.EnsureMinimumSize(
					details.WindowPosition
				);
				details.SessionID = ViewModel.K();

				details.ColumnDisplayStates = GridTableView()
					.GetColumnDisplayStates();

				details.TimeGraphHostIDs = base.TargetService()
					.G()
					.Select(
						r => r.C()
							.HostID
					)
					.ToList();

				details.TimeGraphViewPeriod = base.SessionOptions()
					.E();

				if (base.SessionOptions()
						.a() == TimeGraphMode.Resizing)
				{
					details.FocusPeriod = -1;
				}
				else if (base.SessionOptions()
					.a() == TimeGraphMode.Panning)
				{
					details.FocusPeriod = -2;
				}
				else
				{
					details.FocusPeriod = base.SessionOptions()
						.G()
						.TotalMilliseconds;
				}

				return details;
			}
            catch (Exception ex) when (global::C.Ci.A(ex))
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

			ViewModel.a(ShowTimestampedNotice);

			ViewModel.a(HandleViewRequest);
			ViewModel2()
				.RemoveGraphSelected(HandleViewRequest);
			AppDelegate.PingServer()
				.MagnetoSentinelOnlineStatusChanged -= SidekickOnlineStatusChanged;

			((TraceViewModel)ViewModel).bA.e(TimeGraphViewChanged);
			((TraceViewModel)ViewModel).bA.d(FocusPeriodViewChanged);
			ViewModel.a(OnCollectorStatusChanged);
			ViewModel.j()
				.a(OnTraceIntervalChanged);
			ViewModel.a(OnPersistenceModeChanged);
			ViewModel.a(LocalConfigurationChangedHandler);
			ViewModel.a(OnTargetHostChanged);
			((TraceViewModel)ViewModel).bA.a(TimeGraphChangedHandler);
			((TraceViewModel)ViewModel).B()
				.a(OnTimeGraphCollectionChanged);

			try
			{
				CollectorStatus status = ViewModel.E();
				if (status == CollectorStatus.Paused
					|| status == CollectorStatus.Tracing)
				{
					SessionPersistenceMode? persistenceMode = ViewModel.J();
					if (persistenceMode == SessionPersistenceMode.PersistLocally)
					{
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

			Window.ContentView.TimeSliderView.Slider
				.Target = null;
			base.OnClosed();
		}

		protected override void OnIntervalChanged(PromptLabels labels)
		{
			base.OnIntervalChanged(labels);
			IBaseConfiguration configuration = ((IPingServerSettings)AppDelegate.PingServer())
				.GetConfigurations()
				.FirstOrDefault(config => config.ID == labels.GetSecondaryText());
			if (configuration != null)
			{
				((TraceViewModel)ViewModel).A(configuration.ID);
			}
		}

		protected override bool CanRunTrace(IHost host)
		{
			if (!base.CanRunTrace(host))
			{
				return false;
			}

			if (AppDelegate.CurrentLicense()
					.IsFreeMode()
				&& !ViewModel.a(host))
			{
				return false;
			}

			return true;
		}

		public void TitlebarAccessory()
		{
			if (ViewModel.G())
			{
				restoreTalkerViewOnActiveAgain = true;
				ViewModel.N();
			}
		}

		public void ControlPanel()
		{
			if (restoreTalkerViewOnActiveAgain)
			{
				restoreTalkerViewOnActiveAgain = false;
				ViewModel.m();
			}
		}

		protected override void OnRefresh()
		{
			if (ViewModel.G())
			{
				ViewModel.N();
				return;
			}

			string url = base.ControlPanel()
				.IntervalInput
				.A()
				.Trim();

			ScanCommandRunner.A(
				OpenTraceTargetAsync(url, true),
				ExceptionReporter.Current.ShowExceptionDialog
			);
		}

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

		public void OpenIPAddress(
			IPAddress ip,
			long? traceId = null
		)
		{
			string target = ip.ToString();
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
			if (!AppDelegate.CurrentLicense()
				.IsValid())
			{
				return;
			}

			resolver.SentinelId = ((TraceViewModel)ViewModel).E();

			try
			{
				resolver.Target = global::c.cW.A(resolver.TargetText, false);
				if (createNew
					&& ViewModel.f()
					&& ViewModel.d() == resolver.Target.B()
					&& !ViewModel.I()
						.a())
				{
					await resolver.ResolveSentinelAsync()
						.ConfigureAwait(false);

					return;
				}
			}
			catch (global::c.cV e)
			{
				await AlertDialog.ShowSheetWithInfoAsync(
					Window,
					Strings.InvalidTraceTarget,
					e.Message,
					NSAlertStyle.Warning
				);
				return;
			}

			long sentinelId = ((TraceViewModel)ViewModel).E();
			IPAddress rTTarget = null;
			try
			{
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
								((TraceViewModel)ViewModel).A(),
								((TraceViewModel)ViewModel).a(),
								null,
								true
							);
				}
				else
				{
					if (ViewModel.I() != null
						&& ViewModel.I()
							.a()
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
								((TraceViewModel)ViewModel).A(),
								((TraceViewModel)ViewModel).a(),
								null,
								true
							);
				}

				ICollector newCollector =
					await AppDelegate.PingServer()
						.GetCollectorByIDAsync(
							newCollectorID
						);

				if (ViewModel.f())
				{
					ViewModel.a(true);
				}

				ApplyCollector(newCollector);
				ViewModel.l();
			}
			catch (global::a.af e)
			{
				await AlertDialog.ShowSheetWithInfoAsync(
					Window,
					Strings.InvalidTraceTarget,
					e.Message,
					NSAlertStyle.Warning
				);
			}
		}

		public void Session()
		{
			ViewModel.a(true);
			((TraceViewModel)ViewModel).bA.H();
		}

		private void ApplyCollector(ICollector collector)
		{
			ViewModel.A(collector);
			ReloadSettings();
			if (AppDelegate.Instance()
				.HandleDefaultConfig())
			{
				SetTraceInterval(collector.D());
			}

			if (ViewModel.I() != null)
			{
				CollectorStatus status = ViewModel.I()
					.GetStatus();
				OnCollectorStatusChanged(new CollectorStatusEventArgs
				{
					NewStatus = status,
					CollectorID = ViewModel.I()
						.C()
				});
			}

			DeactivateContent();
		}

		public void RestoreWindowDetails(TraceWindowDetails details)
		{
			CGRect frame = RectExtensions.ToCGRect(AppDelegate.EnsureMinimumSize(details.WindowPosition));
			Window.SetFrame(frame, true);
			Window.ContentView.HiddenTimeGraphSplitterSize = details.SplitterBarLocation;
			GridTableView()
				.ApplyColumnDisplayStates(details.ColumnDisplayStates);

			if (details.FocusPeriod > 0d)
			{
				TimeSpan focusPeriod = TimeSpan.FromMilliseconds(details.FocusPeriod);
				base.SessionOptions()
					.a(TimeGraphMode.Fixed);
				base.SessionOptions()
					.B(focusPeriod);
			}
			else if (details.FocusPeriod == -1d)
			{
				base.SessionOptions()
					.a(TimeGraphMode.Resizing);
			}
			else if (details.FocusPeriod == -2d)
			{
				base.SessionOptions()
					.a(TimeGraphMode.Panning);
			}

			if (details.TimeGraphViewPeriod != default(TimeSpan)
				&& !AppDelegate.CurrentLicense()
					.IsFreeMode())
			{
				base.SessionOptions()
					.A(details.TimeGraphViewPeriod);
			}

			foreach (int hostId in details.TimeGraphHostIDs)
			{
				IHost host = ViewModel.A(hostId);
				if (host != null)
				{
					base.TargetService()
						.B(host, ViewModel.h());
				}
			}
		}

		public void OnCollectorStarted(ICollector collector)
		{
			Session();
			ApplyCollector(collector);
		}

		public override void ActivateContent()
		{
			string content = ViewModel.j()
				.A((List<List<string>>)null);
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
				if (args.NewStatus == CollectorStatus.Disposed)
				{
					Close();
					return;
				}

				if (AppDelegate.Instance()
					.HandleDefaultConfig())
				{
					base.ControlPanel()
						?.d()
						?.A(
							AppDelegate.Instance()
								.IsMagnetoConnected()
							&& args.NewStatus == CollectorStatus.Paused
						);
				}

				UpdateWindowTitle();

				string traceDescriptionAlias = ViewModel.D() == null
					? string.Empty
					: ViewModel.D()
						.ToString();
				base.ControlPanel()
					.SetCaption(
						ViewModel.d()
						?? string.Empty,
						traceDescriptionAlias
					);

				base.ControlPanel()
					.ApplyIconTheme(
						args.NewStatus == CollectorStatus.Tracing
					);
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
					.a(((TraceViewModel)ViewModel).a());
				base.ApplyClientConfiguration();

				//Track recent targets once the trace is established.
				if (args.NewStatus == CollectorStatus.Tracing)
				{
					base.AddTargetToHistory(
						global::c.cW.A(
							ViewModel.d(),
							false
						)
					);
				}
			});
		}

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
			return ViewModel.c()
				.PreferredName;
		}

		private IHost GetTargetHost()
		{
			return ViewModel.c();
		}

		#endregion

		#region UI Updates

		private void ViewModelInitialUpdatingUI()
		{
			if (Window.ContentView?.TimeSliderView == null)
			{
				return;
			}

			if (ViewModel.G())
			{
				IDateTimeRange rangeForPresentingTrace =
					ViewModel.O();

				Window.ContentView.TimeSliderView.Slider
					.MaxValue = rangeForPresentingTrace.End.ToUnixTime();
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
							.E()
							.TotalMilliseconds
					)
						.ToUnixTime();
			}
			else
			{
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

		private void FocusPeriodChanged()
		{
			DateTime viewStart = base.SessionOptions()
				.c() != DateTime.MinValue
				? base.SessionOptions()
					.c()
				: DateTime.UtcNow;

			DateTime viewEnd = base.SessionOptions()
				.C() != DateTime.MinValue
				? base.SessionOptions()
					.C()
				: DateTime.UtcNow;

			Window.ContentView.TimeSliderView.Slider
				.MaxValue = viewEnd.ToUnixTime();

			long divisorVal;
			divisorVal = (long) (base.SessionOptions()
				.E()
				.Ticks
				* .2f);
			try
			{
				Window.ContentView.TimeSliderView.Slider
						.MinValue =
					viewStart.AddTicks(-divisorVal)
						.AddMilliseconds(
							base.SessionOptions()
								.E()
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
						.d()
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

		private void UpdateTargetHostValue()
		{
			string traceDescriptionAlias = ViewModel.D() == null
				? string.Empty
				: ViewModel.D()
					.ToString();

			base.ControlPanel()
				.SetCaption(
					ViewModel.d()
					?? string.Empty,
					traceDescriptionAlias
				);

			GridRowView targetHostRow = GridTableView()
				.GetTargetHostRow();
			if (targetHostRow?.GetRowData() != null)
			{
				targetHostRow.GetRowData()
					.A(ViewModel.D());
				targetHostRow.GetIkColumn()
					?.A(
						targetHostRow.GetRowData()
					);
			}

			ColumnGridView roundTripRow = GridTableView()
				.GetRoundTripRow();
			if (roundTripRow?.GetRowData() != null)
			{
				roundTripRow.GetRowData()
					.A(ViewModel.D());
				roundTripRow.UpdateRow(roundTripRow.GetRowData());
			}
		}

		private void ApplyTimeGraphChange()
		{
			if (!CanDisplayTimeGraph(ViewModel.c(), ViewModel.h()))
			{
				return;
			}

			if (AppDelegate.LicenseService()
				.GetCurrent()
				.IsFreeMode())
			{
				((TraceViewModel)ViewModel).bA.a(TimeGraphMode.Resizing);
				ShowHistoryAnalysisNag();
			}

			if (base.SessionOptions()
				.a() == TimeGraphMode.Fixed)
			{
				Window.ContentView.TimeSliderView.Slider
						.DoubleValue =
					Window.ContentView.TimeSliderView.Slider
						.MaxValue;
			}
		}

		private void OnDisplaySettingsChanged()
		{
			base.ApplyClientConfiguration();
			ReloadSettings();
		}

		private void UpdateRoundTripText()
		{
			GridTableView()
				.GetRoundTripRow()
				.SetCenteredText(base.SessionOptions()
					.C(ViewModel.o()));
		}

		#endregion

        private sealed partial class TraceTargetResolver
        {
            public global::c.cW Target;

            public TraceWindowController Owner;

            public long SentinelId;

            public string TargetText;

            internal bool MatchesSentinelId(IClientSentinelInfo sentinel)
            {
                return sentinel.ID == SentinelId;
            }
        }
    }
}
