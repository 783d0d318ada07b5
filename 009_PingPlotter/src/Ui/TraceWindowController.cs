/*
 * Builds and drives the content of one trace window. The trace grid sits in a vertical stack with
 * an optional time-graph pane; that stack sits beside an optional alerts sidebar; maintenance and
 * capacity banners run along the bottom. LoadView must run before anything that touches View,
 * because it creates the split views the other methods resize. Grid selection and row-count events
 * flow into the latency trackers and the alerts panel. Editing a comment on a session that has not
 * been saved yet triggers a confirm-and-persist flow with a progress sheet, and then the edit is
 * retried.
 */
using AppKit;
using CoreGraphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ThreadingTask = System.Threading.Tasks.Task;
using Foundation;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using PingPlotter.Mac;
using MagHubShared;
using AppShell;
using App.Platform;
using AppUi;
using AlertLog.Views;
using Controls;
using a;
using C;

namespace Ui
{
	public class TraceWindowController : NSViewController
	{
		/// <summary>
		/// Supplies the latency trackers for this window, one per monitored host/collector pair,
		/// read through GetAll().
		/// </summary>
		private Events.HostRegistry _appSingletons;
		private TraceGridViewController _traceGridController;
		private TimeGraphListController _timeRangeViewController;

		[Obfuscation(Exclude = true)]
		new public BaseTraceWindowContentView View { get { return (BaseTraceWindowContentView)base.View; } set { base.View = value; } }

		public enum AlertPanelState
		{
			Hidden,
			Visible
		}

		/// <summary>
		/// Invoked only when the time graph is shown or hidden because the tracker count changed.
		/// </summary>
		public System.Action SelectionChanged;
		/// <summary>
		/// Null whenever the alerts sidebar is not shown; RecalculateTimeGraphRows skips alert
		/// updates in that state.
		/// </summary>
		private AlertViewController _userAlertViewController;
		private GridType _gridType;
		protected readonly DisplaySettings displaySettings;

		public TraceGridViewController Grid()
		{
			return _traceGridController;
		}

		public TimeGraphListController StatusBarModel()
		{
			return _timeRangeViewController;
		}

		public AlertViewController UserAlert()
		{
			return _userAlertViewController;
		}

        /// <summary>
        /// Creates both child controllers from the same settings and registry. It then subscribes
        /// to comment edits and graph changes before any view exists; those handlers touch View
        /// only when they fire.
        /// </summary>
        public TraceWindowController(GridType pType, DisplaySettings pDisplaySettings, ErrorReporting.ColumnDefList pDisplayOptions, ErrorReporting.ColumnDefList pColors, Events.HostRegistry pAppSingletons)
		{
			displaySettings = pDisplaySettings;
			_gridType = pType;
			_appSingletons = pAppSingletons;

			_traceGridController = new TraceGridViewController(pType, pDisplaySettings, pDisplayOptions, pColors, pAppSingletons);
			_timeRangeViewController = new TimeGraphListController(pAppSingletons, pDisplaySettings);

			StatusBarModel().AddCommentRequested(EditCommentCausedDataUpdateHander);
			StatusBarModel().AddGraphsChanged(OnAlertCountChanged);
		}

		private void OnAlertCountChanged(AlertCountChangedArgs pArgs)
		{
			// The time graph should be visible exactly when at least one tracker exists. Nothing
			// happens unless the current visibility disagrees, so repeated events with the same
			// count do not fire SelectionChanged.
			if (_appSingletons.GetAll().Length > 0 != IsTimeGraphShown())
			{
				SetTimeGraphShown(_appSingletons.GetAll().Length > 0);
				SelectionChanged?.Invoke();
			}
		}

		/// <summary>
		/// Returns a list of alert targets
		/// for the currently selected rows if they are
		/// trace rows.
		/// </summary>
		private List<AlertTarget> GetAlertTargets()
		{
			// Produces one target per selected grid row, pairing the row host's ID with its
			// collector's session ID; an empty selection gives an empty list.
			List<AlertTarget> targets = new List<AlertTarget>();

			foreach (Events.RouteHostEntry trace in Grid().View.TableView.GetSelectedRows())
			{
				AlertTarget target = new AlertTarget() { HostID = trace.Host.HostID, SessionID = trace.Collector.SessionID };
				targets.Add(target);
			}

			return targets;
		}

		public override void LoadView()
		{
			// Builds the view tree: content view, then the alerts split view, then the graph split
			// view, then the trace grid. The time-graph scroll view is not added here;
			// SetTimeGraphShown inserts it later.
			View = new BaseTraceWindowContentView();
			View.TraceGrid = Grid().View;
			View.TimeGraphHolder = StatusBarModel().View;
			View.TimeGraphScrollView = StatusBarModel().GetDocumentView();
			// Seeds the saved splitter size from the current one, so the first
			// SetTimeGraphShown(true) restores a real value.
			View.HiddenTimeGraphSplitterSize = View.TimeGraphSplitterSize;

			Grid().View.TableView.RowSelectionChanged += RowSelectionChanged;
			Grid().View.TableView.RowCountChanged += RowCountChanged;

			// Vertical divider, so the graph stack and the alerts sidebar sit side by side;
			// SplitViewDelegate bounds the divider.
			View.UserAlertSplitView = new SidebarSplitView()
			{
				DividerStyle = NSSplitViewDividerStyle.PaneSplitter,
				IsVertical = true
			};

			View.UserAlertSplitView.Delegate = new SplitViewDelegate();
			View.UserAlertSplitView.AutoresizingMask = (NSViewResizingMask)((uint)NSViewResizingMask.HeightSizable | (uint)NSViewResizingMask.WidthSizable | (uint)NSViewResizingMask.MaxXMargin | (uint)NSViewResizingMask.MaxYMargin);
			View.UserAlertSplitView.SetFrameSize(View.Frame.Size);
			View.AddSubview(View.UserAlertSplitView);

			View.SplitView = new MainGraphSplitView()
			{
				DividerStyle = NSSplitViewDividerStyle.PaneSplitter
			};
			View.SplitView.AutoresizingMask = (NSViewResizingMask)((uint)NSViewResizingMask.HeightSizable | (uint)NSViewResizingMask.WidthSizable | (uint)NSViewResizingMask.MaxXMargin | (uint)NSViewResizingMask.MaxYMargin);
			View.SplitView.SplitterResized += SplitView_SplitterResized;
			View.UserAlertSplitView.AddSubview(View.SplitView);
			View.SplitView.AddSubview(View.TraceGrid);

			// add status bar for unlicensed state
			if (AppDelegate.CurrentLicense().EffectiveMode != LicenseStatusMode.Free)
			{
				// Hiding the capacity banner also runs ApplyMaintenanceMessage, which may still
				// show the maintenance banner for this license.
				SetAlertPanelState(AlertPanelState.Hidden);
			}
		}

		/// <summary>
		/// When the user slides the view's splitter, the rendering gets shifted a bit so we need
		/// to kick it off.
		/// </summary>
		private void SplitView_SplitterResized(MainGraphSplitView pMainGraphSplitView)
		{
			StatusBarModel().View.NeedsLayout = true;
		}

		private void RowSelectionChanged(IEnumerable<Events.RouteHostEntry> pTraceGridModels)
		{
			// Each tracker is marked active only if the selection is non-empty and contains its
			// host. Selecting two rows activates both trackers without scrolling; selecting
			// exactly one also scrolls the time graph to that host.
			ICollection<Events.HostLatencyTracker> models = _appSingletons.GetAll();
			foreach (Events.HostLatencyTracker model in models)
			{
				if (pTraceGridModels.Any())
				{
					if (pTraceGridModels.Any(x => x.Host == model.GetHost2()))
					{
						if (pTraceGridModels.Count() == 1)
						{
							StatusBarModel().ScrollToHost(model.GetHost2(), model.GetCollector());
						}

						model.SetIsActive(true);
					}
					else
					{
						model.SetIsActive(false);
					}
				}
				else
				{
					model.SetIsActive(false);
				}
			}
			// An empty selection deactivates every tracker and skips the alert refresh.
			if (!pTraceGridModels.Any())
			{
				return;
			}
			RecalculateTimeGraphRows();
		}

		private void RowCountChanged()
		{
			RecalculateTimeGraphRows();
		}

		private void RecalculateTimeGraphRows()
		{
			_userAlertViewController?.UpdateAlerts(Grid().View.TableView.GetTraceGraphRowsNonEmpty(), Grid().View.TableView.GetSelectedRowsNonEmpty());
		}

		public void ShowUserAlerts()
		{
			// In free mode the alerts panel never opens; instead the freeware banner is shown in
			// every open window, not only this one.
			if(AppDelegate.CurrentLicense() != null && AppDelegate.CurrentLicense().EffectiveMode == LicenseStatusMode.Free )
			{
				foreach (TraceWindowController2 x in AppDelegate.OpenWindows())
				{
					x.ShowFreeWareBanner(StringTable.m_AppFullName());
				}
				return;
			}
			// An existing panel is torn down first, so repeated calls never stack two sidebars.
			if (View.UserAlertView != null)
			{
				HideUserAlerts();
			}

			_userAlertViewController = new AlertViewController(_gridType);
			RecalculateTimeGraphRows();
			_userAlertViewController.ClearAlerts();
			View.UserAlertView = _userAlertViewController.View;
			View.UserAlertSplitView.AddSubview(View.UserAlertView);

			// The sidebar takes a fixed 365 points and the graph stack gets the rest. For example,
			// an 1000-point-wide view gives 635 to the graphs. The time slider is 40 points
			// narrower than the graph stack and 30 points tall.
			View.SplitView.SetFrameSize(new CGSize(View.Frame.Size.Width - 365, View.Frame.Size.Height));
			View.UserAlertView.SetFrameSize(new CGSize(365, View.Frame.Size.Height));
			View.TimeSliderView?.SetFrameSize(new CGSize(View.SplitView.Frame.Width - 40, 30));
		}

		public void HideUserAlerts()
		{
			// Each step tolerates an absent panel, so this also runs when no sidebar is shown; the
			// graph stack then takes the full view size.
			View.UserAlertView?.RemoveFromSuperview();
			View.UserAlertView?.Teardown(false);
			View.UserAlertView = null;
			View.SplitView.SetFrameSize(View.Frame.Size);
			_userAlertViewController?.Dispose();
			_userAlertViewController = null;
			View.TimeSliderView?.SetFrameSize(new CGSize(View.SplitView.Frame.Width - 40, 30));
		}

		public override void ViewWillAppear()
		{
			base.ViewWillAppear();
		}

		public void SetAlertPanelState(AlertPanelState operation, int pTOPLimit = 0, int pHostCount = 0)
		{
			// Hidden clears the capacity banner and re-evaluates the maintenance banner. Visible
			// shows the capacity banner only when both counts are positive, which also keeps the
			// division in UpdateCloudConnectStatusBar away from a zero limit.
			if(operation == AlertPanelState.Hidden)
			{
				SetCloudConnectBarVisible(false);
				ApplyMaintenanceMessage();
				return;
			}
			if(pTOPLimit > 0 && pHostCount > 0)
			{
				SetMaintenanceBarVisible(false);
				UpdateCloudConnectStatusBar(pTOPLimit, pHostCount);
			}
		}

		private void UpdateCloudConnectStatusBar(int pTOPLimit, int pHostCount)
		{
			string statusMessage = StringTable.m_EmptyString();
			string statusMessageHelp = StringTable.m_CloudConnectStatusMessageHelp();

			double hostCount = Double.Parse(pHostCount.ToString());
			double topLimit = Double.Parse(pTOPLimit.ToString());
			// Fill ratio of hosts to limit. For example, 19 hosts against a limit of 20 gives 95,
			// which reaches the 90 threshold and shows the approaching-limit text. 20 of 20
			// instead gives the at-capacity text, and a limit of 1 with 1 host gives the one-host
			// wording.
			double fillPercent = hostCount / topLimit;
			if (fillPercent * 100 >= 90)
			{
				statusMessage = ClientDisplayStringHelpers.ApproachingLimit(pHostCount, pTOPLimit);
			}
			if(pHostCount == pTOPLimit)
			{
				statusMessage = ClientDisplayStringHelpers.RunningAtCapacity(pTOPLimit);
				if(pTOPLimit == 1)
				{
					statusMessage = StringTable.m_ApplicationAtHosLimit_OneHost();
				}
			}

			// The banner is touched only when its text or button label differ after trimming, so
			// repeated calls with the same counts leave it alone. No message, as in 5 of 20 hosts,
			// removes the banner.
			if (!String.IsNullOrEmpty(statusMessage))
			{
				string currentMessage = View?.CloudConnectStatusBar?.Message().Trim() ?? StringTable.m_EmptyString();
				string currentMessageHelp = View?.CloudConnectStatusBar?.ButtonLabel().Trim() ?? StringTable.m_EmptyString();
				if ( currentMessage != statusMessage.Trim() || currentMessageHelp != statusMessageHelp.Trim())
				{
					SetCloudConnectBarVisible(true);
					View.CloudConnectStatusBar.SetMessage(statusMessage);
					View.CloudConnectStatusBar.SetButtonLabel(statusMessageHelp);
				}
			}
			else
			{
				SetCloudConnectBarVisible(false);
			}
        }
		
        private void ApplyMaintenanceMessage()
        {  
			string statusMessage = StringTable.m_EmptyString();
			string statusMessageHelp = StringTable.m_EmptyString();

			// With an assigned entitlement, only a failed or terminated subscription yields a
			// message. Otherwise the checks run in order: grace period, then whether the
			// subscription is still active or the reminder is snoozed, then the end-of-maintenance
			// date.
			if (AppDelegate.CurrentLicense().HasAssignedEntitlement())
			{
				if (AppDelegate.CurrentLicense().GetSubscriptionState() == SubscriptionStatus.Failed)
				{
					statusMessage = StringTable.m_MaintenanceStatusMessage();
					statusMessageHelp = StringTable.m_MaintenanceStatusMessageHelp();
				}
				else if (AppDelegate.CurrentLicense().GetSubscriptionState() == SubscriptionStatus.Terminated)
				{
					statusMessage = StringTable.m_MaintenanceStatusMessage_Expired();
					statusMessageHelp = StringTable.m_MaintenanceStatusMessageHelp_Expired();
				}
			}
			else
			{
				DateTime? gracePeriodEndDate = AppDelegate.CurrentLicense().GetGracePeriodEnd();
				// Matches a grace-period end later than seven days before now, so a date already
				// up to a week past still produces the message.
				if (gracePeriodEndDate != null && gracePeriodEndDate > DateTime.Now - TimeSpan.FromDays(7))
				{
					statusMessageHelp = StringTable.m_StartupSetupInstructions();
					statusMessage = StringTable.m_GracePeriodEndingStatusMessage() + gracePeriodEndDate?.ToString(StringTable.m_DateMask()) + StringTable.m_GracePeriodEndingStatusMessage_2();
				}
				else if (!AppDelegate.CurrentLicense().IsOutOfSubscription() || AppDelegate.GeneralSettings().HideMaintReminderTill > DateTime.Now)
				{
					SetMaintenanceBarVisible(false);
				}
				else
				{
					statusMessageHelp = StringTable.m_TrialStatusMessageHelp();
					// A date in the past shows the expired text. One 10.5 days ahead is under 21,
					// so the remaining days are formatted into the trial message. Dates 21 or more
					// days ahead leave the message empty.
					if (AppDelegate.CurrentLicense().GetEOMTDate() < DateTime.Now)
					{
						statusMessage = StringTable.m_EOMTDateExpired() + AppDelegate.CurrentLicense().GetEOMTDate().ToString(StringTable.m_DateMask());
					}
					else if ((AppDelegate.CurrentLicense().GetEOMTDate() - DateTime.Now).TotalDays < 21)
					{
						statusMessage = StringTable.m_TrialStatusMessage() + (AppDelegate.CurrentLicense().GetEOMTDate() - DateTime.Now).TotalDays.ToString(StringTable.m_DoubleFormat()) + StringTable.m_TrialStatusMessage1() + AppDelegate.CurrentLicense().GetEOMTDate().ToString(StringTable.m_DateMask());
					}
					else
					{
						statusMessage = StringTable.m_EmptyString();
					}
				}
			}

			// Any branch that chose no text falls back to the license's own message and the
			// invalid-maintenance help. The bar is hidden only if that message is empty as well.
			if(String.IsNullOrEmpty(statusMessage))
            {
				statusMessage = AppDelegate.CurrentLicense().GetMessage();
				statusMessageHelp = StringTable.m_MaintInvalidHelpMessage();
            }

			if (!String.IsNullOrEmpty(statusMessage))
			{
				string currentMessage = View?.MaintenanceStatusBar?.GetMessage().Trim() ?? StringTable.m_EmptyString();
				string currentMessageHelp = View?.MaintenanceStatusBar?.GetRenewLabel().Trim() ?? StringTable.m_EmptyString();
				if ( currentMessage != statusMessage.Trim() ||
					currentMessageHelp != statusMessageHelp.Trim())
				{
					SetMaintenanceBarVisible(true);
					View.MaintenanceStatusBar.SetMessage(statusMessage);
					View.MaintenanceStatusBar.SetRenewLabel(statusMessageHelp);
				}
			}
			else
			{
				SetMaintenanceBarVisible(false);
			}
		}
		internal void SetMaintenanceBarVisible(bool pShow)
		{
			// The banner is created once and is 30 points tall, so the time slider is lifted by
			// 30. Hiding it disposes the banner and returns the slider to the bottom. Graphs are
			// re-laid out in every case, even when nothing changed.
			if (pShow && View.MaintenanceStatusBar == null)
			{
				View.MaintenanceStatusBar = new MaintenanceBannerView();
				View.MaintenanceStatusBar.AddRefreshHandler(MaintenanceStatusBarHidden);
				View.MaintenanceStatusBar.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
				View.MaintenanceStatusBar.SetFrameSize(new CGSize(View.Bounds.Width, 30));
				View.TimeSliderView?.SetFrameOrigin(new CGPoint(0, 30));
				View.AddSubview(View.MaintenanceStatusBar);
			}
			else if (!pShow && View.MaintenanceStatusBar != null)
			{
				View.UserAlertSplitView.SetFrameSize(View.Bounds.Size);
				View.MaintenanceStatusBar.RemoveFromSuperview();
				View.MaintenanceStatusBar.Dispose();
				View.MaintenanceStatusBar = null;
				View.TimeSliderView?.SetFrameOrigin(new CGPoint(0, 0));
			}
			StatusBarModel().LayoutGraphs();
		}
		internal void SetCloudConnectBarVisible(bool pShow)
		{
			// Mirrors SetMaintenanceBarVisible for the capacity banner, at the same 30-point
			// height and slider offset.
			if (pShow && View.CloudConnectStatusBar == null)
			{
				View.CloudConnectStatusBar = new RenewBannerView();
				View.CloudConnectStatusBar.AddRenewHandler(CloudConnectStatusBarHidden);
				View.CloudConnectStatusBar.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.MaxXMargin;
				View.CloudConnectStatusBar.SetFrameSize(new CGSize(View.Bounds.Width, 30));
				View.TimeSliderView?.SetFrameOrigin(new CGPoint(0, 30));
				View.AddSubview(View.CloudConnectStatusBar);
			}
			else if (!pShow && View.CloudConnectStatusBar != null)
			{
				View.UserAlertSplitView.SetFrameSize(View.Bounds.Size);
				View.CloudConnectStatusBar.RemoveFromSuperview();
				View.CloudConnectStatusBar.Dispose();
				View.CloudConnectStatusBar = null;
				View.TimeSliderView?.SetFrameOrigin(new CGPoint(0, 0));
			}
			StatusBarModel().LayoutGraphs();
		}

		/// <summary>
		/// Dismissing the banner in one window hides it in every other open window whose controller
		/// has a view. This window is skipped because it was already handled on the first line.
		/// </summary>
		private void CloudConnectStatusBarHidden()
		{
			SetCloudConnectBarVisible(false);
			//it should update all other windows
			foreach (TraceWindowController2 window in AppDelegate.OpenWindows())
			{
				if (window.ContentController() != this && window.ContentController().View != null)
				{
					window.ContentController().SetCloudConnectBarVisible(false);
				}
			}
		}

		private void MaintenanceStatusBarHidden()
		{
			SetMaintenanceBarVisible(false);
			//it should update all other windows
			foreach (TraceWindowController2 window in AppDelegate.OpenWindows())
			{
				if (window.ContentController() != this && window.ContentController().View != null)
				{
					window.ContentController().SetMaintenanceBarVisible(false);
				}
			}
		}

		public bool IsTimeGraphShown()
		{
			// Visibility is judged by whether the scroll view is currently a subview of the graph
			// split view, not by a separate flag.
			bool result = View.SplitView.Subviews.Contains(View.TimeGraphScrollView);
			return result;
		}

		public void SetTimeGraphShown(bool pShow)
		{
			// The splitter size is saved before removal and restored after re-adding, so the
			// user's last split survives a hide and show. While hidden, the first remaining
			// subview, the trace grid, fills the split view.
			if (!pShow && View.SplitView.Subviews.Contains(View.TimeGraphScrollView))
			{
				View.HiddenTimeGraphSplitterSize = View.TimeGraphSplitterSize;
				View.TimeGraphScrollView.RemoveFromSuperview();
				View.SplitView.Subviews.FirstOrDefault()?.SetFrameSize(View.SplitView.Frame.Size);
			}
			if (pShow && !View.SplitView.Subviews.Contains(View.TimeGraphScrollView))
			{
				View.SplitView.AddSubview(View.TimeGraphScrollView);
				View.TimeGraphSplitterSize = View.HiddenTimeGraphSplitterSize;
			}
		}

        private void EditCommentCausedDataUpdateHander(ICollector pCallingCollector, IComment pCommentToEdit, CommentAction pAction)
        {
            // The update runs on a thread-pool task. If the session has not been persisted yet,
            // the main thread prompts for persistence and then re-runs this whole handler. A
            // cancelled prompt is swallowed, and the edit is dropped.
            void doIt()
            {
                try
                {
					pCallingCollector.UpdateComment(pCommentToEdit, pAction);
                }
                catch (DataAccess.SessionHasNotBeenPersistedException)
                {
                    this.BeginInvokeOnMainThread(doOnMainThread);
                }
            }

			ThreadingTask.Run(doIt);

			void doOnMainThread()
            {
                startumport();
            }

            async void startumport()
            {
                try
                {
					await RunImportAsync(pCallingCollector);
					EditCommentCausedDataUpdateHander(pCallingCollector, pCommentToEdit, pAction);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

		public async ThreadingTask RunImportAsync(ICollector pCallingCollector)
		{
			CancellationTokenSource confirmationCancellation = new CancellationTokenSource();
			// The user confirms first; declining throws OperationCanceledException, which the
			// comment-edit flow treats as a quiet abort.
			bool result = await AlertDialog.ShowSheetWithButtonsAsync<bool>(View.Window, confirmationCancellation, NSAlertStyle.Informational,
				StringTable.GetString718(),
				StringTable.GetString719(),
				new NamedValue<bool>[]
				{
					NamedValue<bool>.Create(StringTable.m_ResetCRACNTAgent(), true),
					NamedValue<bool>.Create(StringTable.m_Cancel(), false)
				});

            if (!result)
			{
				throw new OperationCanceledException();
			}

            var alertAccessory = new NSView(new CoreGraphics.CGRect(0, 0, 200, 40));
			// The progress bar runs from 0 to 100, matching ProgressPercent from the progress
			// events.
			var progressIndicator = new NSProgressIndicator(new CoreGraphics.CGRect(10, 12, 180, 15))
			{
				Indeterminate = false,
				MinValue = 0,
				MaxValue = 100
			};

			alertAccessory.AddSubview(progressIndicator);

			SheetDialog<bool> notification = new SheetDialog<bool>(View.Window, alertAccessory, StringTable.GetString720());

			// The progress object is created off the main thread. Its LoaderID ties the persist
			// call to the progress events this sheet listens to.
			IProgressInfo progressInfo = await ThreadingTask.Run(() => AppDelegate.PingServer().CreateProgressInfo());

			void changedHandler(IProgressChangedEventArgs pArgs)
			{
				void updateProgressBar()
				{
					if(!String.IsNullOrEmpty(pArgs.StatusMessage))
					{
						notification.Title = pArgs.StatusMessage;
					}
					progressIndicator.DoubleValue = (double)pArgs.ProgressPercent;
				}
				// Progress events can arrive off the main thread, so UI updates are posted to it.
				// An empty status message leaves the title unchanged.
				this.BeginInvokeOnMainThread(updateProgressBar);
	        }

			// The handler is attached before the persist task starts, so the earliest progress
			// reports reach the sheet.
			progressInfo.ProgressChanged += changedHandler;

			var persistTask = ThreadingTask.Run(persist);

			void persist()
			{
				pCallingCollector.PersistEntities(progressInfo.LoaderID);
			}

			void onCancelPressed()
			{
				progressInfo.Cancel();
			}

			var action = notification.ShowAsync(StringTable.m_Cancel(), true, Array.Empty<NamedValue<bool>>());
			
			// Register cancel handler so clicking the cancel button cancels the operation we started
			var cancelationToken = notification.CancelSource.Token;
			cancelationToken.Register(onCancelPressed);
			
			// Whichever finishes first decides the outcome. If the sheet closes first, the user
			// cancelled, so persistence is cancelled and the caller sees
			// OperationCanceledException.
			ThreadingTask completed = await ThreadingTask.WhenAny(persistTask, action);

			if (completed != persistTask)
			{
				progressInfo.Cancel();
				throw new OperationCanceledException();
			}

			// Closes the sheet once persistence finishes, then awaits the finished task so any
			// exception it raised reaches the caller.
			notification.CancelSource.Cancel();
			await persistTask;
		}

		private class SplitViewDelegate : NSSplitViewDelegate
		{
			public override nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMax, nint dividerIndex)
			{
				// Keeps the divider far enough left that the sidebar stays at least 365 points
				// wide, matching ShowUserAlerts; half the divider thickness is subtracted.
				return splitView.Bounds.Width - 365 - splitView.DividerThickness / 2;
			}

			public override nfloat ConstrainSplitPosition(NSSplitView splitView, nfloat proposedPosition, nint dividerIndex)
			{
				// The divider never moves closer than 50 points to the left edge.
				return (nfloat)Math.Max(50, proposedPosition);
			}

			public override bool ShouldAdjustSize(NSSplitView splitView, NSView view)
			{
				// Only the first pane, the graph stack, absorbs window resizing, so the alerts
				// sidebar keeps its width.
				return splitView.Subviews[0] == view;
			}
		}
	}
}
