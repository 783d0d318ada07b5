/*
 * Base window controller for trace windows. Initialize creates the TraceWindow, its titlebar
 * accessory and control panel, and the content controller. It also wires control-panel, menu,
 * grid, drag-and-drop, search and session events to handlers, some of which subclasses override.
 * HandleWindowClosed removes those same handlers, disposes the session and then invokes the
 * released callbacks. The main-thread helpers drop queued work once IsClosed is set. SetSession
 * must be called before Initialize, because Initialize reads the session's timer, histories, host
 * registry and interval through Session().
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using a;
using AppKit;
using C;
using c;
using CoreGraphics;
using D;
using e;
using AppShell;
using Foundation;
using Controls;
using AppUi;
using Menus;
using App.Platform;
using AlertLog.Views;
using LocalizationResources;
using ObjCRuntime;
using PingPlotter.Mac;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using System.Threading.Tasks;
using System.Net;
using System.Threading;

namespace Ui
{
    using Strings = LocalizationResources.Strings;
    public abstract class TraceWindowController2 : NSWindowController
    {
        public abstract void ReloadSettings();

        protected abstract void HandleMenuCommand(object p0, EventArgs p1);

        protected abstract void HandleMenuAction(object p0, EventArgs p1);

        public abstract void ActivateContent();

        public abstract void DeactivateContent();

        public abstract string GetWindowTitle();

        [global::System.Reflection.ObfuscationAttribute(Exclude = true)]
        public new TraceWindow Window
        {
            get
            {
                return (TraceWindow)base.Window;
            }
            set
            {
                TraceWindow u;
                SetShellWindow(u = value);
                base.Window = u;
            }
        }

        public TraceWindow ShellWindow()
        {
            return shellWindow;
        }

        private void SetShellWindow(TraceWindow u)
        {
            shellWindow = u;
        }

        public TraceWindowController ContentController()
        {
            return Window.ContentViewController;
        }

        /// <summary>
        /// Adds a callback without a lock. If another thread changes released between the read and
        /// the compare-exchange, the loop retries with the newer value, so neither change is lost.
        /// </summary>
        public void Released(Action<TraceWindowController2> u)
        {
            Action<TraceWindowController2> v = released;
            Action<TraceWindowController2> w;
            do
            {
                w = v;
                Action<TraceWindowController2> x = (Action<TraceWindowController2>)Delegate.Combine(w, u);
                v = Interlocked.CompareExchange(ref released, x, w);
            } while (v != w);
        }

        /// <summary>
        /// Removes the callback using the same compare-and-retry loop as Released.
        /// </summary>
        public void ReleasedRemove(Action<TraceWindowController2> u)
        {
            Action<TraceWindowController2> v = released;
            Action<TraceWindowController2> w;
            do
            {
                w = v;
                Action<TraceWindowController2> x = (Action<TraceWindowController2>)Delegate.Remove(w, u);
                v = Interlocked.CompareExchange(ref released, x, w);
            } while (v != w);
        }

        public TraceGridView GridView()
        {
            // These view accessors go through Window.ContentViewController, so they can only be
            // used after Initialize has assigned it.
            return Window.ContentViewController.Grid().View;
        }

        public TraceGridTableView GridTableView()
        {
            return Window.ContentViewController.Grid().View.TableView;
        }

        public TimeGraphListController ViewModel2()
        {
            return Window.ContentViewController.StatusBarModel();
        }

        public TimeGraphContainer ContentView()
        {
            return Window.ContentViewController.StatusBarModel().View;
        }

        protected TitlebarAccessoryController TitlebarAccessory()
        {
            return titlebarAccessory;
        }

        protected void SetTitlebarAccessory(TitlebarAccessoryController u)
        {
            titlebarAccessory = u;
        }

        public ControlPanelController ControlPanel()
        {
            return controlPanel;
        }

        public void SetControlPanel(ControlPanelController u)
        {
            controlPanel = u;
        }

        protected Events.SessionBase Session()
        {
            return session;
        }

        protected void SetSession(Events.SessionBase u)
        {
            session = u;
        }

        protected Events.HostRegistry TargetService()
        {
            // The session-derived accessors below all dereference Session() and need a session to
            // be set.
            return Session().GetSessionState();
        }

        protected Events.TimeWindow SessionOptions()
        {
            return Session().Timer;
        }

        protected ErrorReporting.ColumnDefList PrimaryHistory()
        {
            return Session().GetPrimarySample();
        }

        protected ErrorReporting.ColumnDefList SecondaryHistory()
        {
            return Session().GetSecondarySample();
        }

        protected bool IsSuppressed()
        {
            return suppressed;
        }

        /// <summary>
        /// Only stores the suppressed flag. ResetTraceResults reads the flag and then clears it, so
        /// a true value affects a single selection change.
        /// </summary>
        protected void SaveTraceFileAsync(bool u)
        {
            suppressed = u;
        }

        public readonly DisplaySettings DisplayOptions = DisplaySettings.GetDefaults();

        public TraceWindowController2()
        {
        }

        ~TraceWindowController2()
        {
        }

        /// <summary>
        /// The order of steps matters. The control panel comes from the titlebar accessory, so the
        /// accessory is created first. The content controller must exist before the grid, table and
        /// search field can be subscribed to. The interval is applied after layout and after the
        /// interval field has focus.
        /// </summary>
        protected void Initialize(GridType u)
        {
            AppDelegate.Instance().AddConnectionStateChangedHandler(new Action(DeactivateContent));
            Window = new TraceWindow();
            Window.Delegate = new TraceWindowDelegate();
            Window.Delegate.AddShouldCloseHandler(new Action(OnWindowClosing));
            Window.Delegate.AddClosedHandler(new Action(HandleWindowClosed));
            // The accessory receives the same DisplayOptions instance as the content controller
            // below, along with the session's timer.
            SetTitlebarAccessory(new TitlebarAccessoryController(u, DisplayOptions, SessionOptions()));
            SetControlPanel(TitlebarAccessory().GetControlPanel());
            ControlPanel().AddClientSelected(new Action<string>(OnTargetChanged));
            ControlPanel().AddClientSelected(new Action(OnRefresh));
            ControlPanel().AddLatencyThresholdsChanged(new Action(OnDisplayRefresh));
            ControlPanel().AddIntervalApplied(new Action(SaveInterval));
            ControlPanel().AddClientSelected(new Action<PromptLabels>(OnIntervalChanged));
            ControlPanel().StateWatcher.Menu.GetNewTargetItem().Activated += OnMenuItemActivated;
            ControlPanel().StateWatcher.Menu.GetResetItem().Activated += HandleMenuCommand;
            ControlPanel().StateWatcher.Menu.GetCloseItem().Activated += HandleMenuAction;
            ((MenuBase)ControlPanel().StateWatcher.Menu).GetMenu().AddWillOpen(new Action(UpdateMenuState));
            // Selecting a client value of type long advances the session directly, without going
            // through a controller method.
            ControlPanel().AddClientSelected(new Action<long>(Session().Advance));
            Session().AddErrorHandler(new Archive.ErrorHandler(ExceptionReporter.Current.ShowExceptionDialog));
            ControlPanel().IntervalInput.AddHistoryRequestedHandler(new Action(UpdateTargetHistory));
            ControlPanel().IntervalInput.AddRemoveRequestedHandler(new Action<string>(RemoveTargetFromHistory));
            ApplyClientConfiguration();
            // The host registry asks this window for the selected graph index through a callback.
            // The callback is replaced with a constant on close.
            TargetService().SelectedGraphIndex = new Func<int>(GetSelectedGraphIndex);
            Window.ContentViewController = new TraceWindowController(u, DisplayOptions, PrimaryHistory(), SecondaryHistory(), TargetService());
            Window.AddTitlebarAccessoryViewController(TitlebarAccessory());
            ControlPanel().FooterPanel.AddCheckedChanged(new Action<bool>(OnUserAlertsToggled));
            Window.ContentViewController.SelectionChanged += UpdateWindowLayout;
            GridTableView().RowSelectionChanged += ResetTraceResults;
            GridTableView().RowDoubleClicked += OnHostChanged;
            Window.ContentView.PP2DragDropped += OnTargetInputChanged;
            // Only single-target windows get a time slider. It starts hidden at 100 by 30 points.
            if (u == GridType.SingleTarget)
            {
                Window.ContentView.TimeSliderView = new SliderContainerView(new CGRect(0, 0, 100, 30))
                {
                    Hidden = true
                };

                Window.ContentView.AddSubview(Window.ContentView.TimeSliderView);
            }

            GridView().TargetSearchView.searchField.Target = this;
            // The search field sends its action to this controller. SendsWholeSearchString makes
            // it fire once the text is committed rather than on every keystroke.
            GridView().TargetSearchView.searchField.Action = new Selector(StringTable.co());
            GridView().TargetSearchView.searchField.SendsWholeSearchString = true;
            GridView().TargetSearchView.searchField.DismissRequested += OnSearchDismissed;
            Window.ContentView.Layout();
            ControlPanel().FocusIntervalField();
            ControlPanel().ApplyInterval(Session().GetInterval());
            // When HandleDefaultConfig returns true, the content starts deactivated and the client
            // label shows the session's elapsed value.
            if (AppDelegate.Instance().HandleDefaultConfig())
            {
                DeactivateContent();
                ControlPanel().RefreshClientLabelAsync(Session().GetElapsed());
                return;
            }
        }

        private void OnUserAlertsToggled(bool u)
        {
            if (u)
            {
                Window.ContentViewController.ShowUserAlerts();
                return;
            }

            Window.ContentViewController.HideUserAlerts();
        }

        private void UpdateWindowLayout()
        {
            Window.UpdateConstraintsIfNeeded();
            Window.LayoutIfNeeded();
        }

        private void OnSearchDismissed()
        {
            GridView().HideSearchWindow(false);
        }

        [global::System.Reflection.ObfuscationAttribute(Exclude = true)]
        public new void InvokeOnMainThread(Action action)
        {
            base.InvokeOnMainThread(new Action(() =>
            {
                if (IsClosed)
                {
                    return;
                }

                action();
            }));
        }

        [global::System.Reflection.ObfuscationAttribute(Exclude = true)]
        public new void BeginInvokeOnMainThread(Action action)
        {
            base.BeginInvokeOnMainThread(new Action(() =>
            {
                if (IsClosed)
                {
                    return;
                }

                action();
            }));
        }

        protected virtual void HandleWindowClosed()
        {
            // Set first so that any main-thread work already queued becomes a no-op while the
            // teardown runs.
            IsClosed = true;
            AppDelegate.Instance().RemoveConnectionStateChangedHandler(new Action(DeactivateContent));
            Window.Delegate.RemoveShouldCloseHandler(new Action(OnWindowClosing));
            Window.Delegate.RemoveClosedHandler(new Action(HandleWindowClosed));
            // Each removal mirrors a subscription made in Initialize. A handler added there and
            // not removed here would keep this controller reachable from the control panel or
            // session.
            ControlPanel().RemoveClientSelected(new Action<string>(OnTargetChanged));
            ControlPanel().RemoveClientSelected(new Action(OnRefresh));
            ControlPanel().RemoveLatencyThresholdsChanged(new Action(OnDisplayRefresh));
            ControlPanel().RemoveIntervalApplied(new Action(SaveInterval));
            ControlPanel().RemoveClientSelected(new Action<PromptLabels>(OnIntervalChanged));
            ControlPanel().StateWatcher.Menu.GetNewTargetItem().Activated -= OnMenuItemActivated;
            ControlPanel().StateWatcher.Menu.GetResetItem().Activated -= HandleMenuCommand;
            ControlPanel().StateWatcher.Menu.GetCloseItem().Activated -= HandleMenuAction;
            ((MenuBase)ControlPanel().StateWatcher.Menu).GetMenu().RemoveWillOpen(new Action(UpdateMenuState));
            ControlPanel().RemoveClientSelected(new Action<long>(Session().Advance));
            Session().RemoveErrorHandler(new Archive.ErrorHandler(ExceptionReporter.Current.ShowExceptionDialog));
            ControlPanel().IntervalInput.RemoveHistoryRequestedHandler(new Action(UpdateTargetHistory));
            ControlPanel().IntervalInput.RemoveRemoveRequestedHandler(new Action<string>(RemoveTargetFromHistory));
            // Points the host registry at a constant index of 0 so it no longer reads from this
            // closed window.
            TargetService().SelectedGraphIndex = new Func<int>(() => 0);
            ControlPanel().FooterPanel.RemoveCheckedChanged(new Action<bool>(OnUserAlertsToggled));
            Window.ContentViewController.SelectionChanged = null;
            GridTableView().RowSelectionChanged -= ResetTraceResults;
            GridTableView().RowDoubleClicked -= OnHostChanged;
            Window.ContentView.PP2DragDropped -= OnTargetInputChanged;
            GridView().TargetSearchView.searchField.DismissRequested = null;
            Window.Delegate.RemoveClosedHandler(new Action(HandleWindowClosed));
            // The session is disposed before the released callbacks run, so listeners receive a
            // controller whose session is no longer usable.
            Session().Dispose();

            if (released != null)
            {
                released(this);
            }
        }

        /// <summary>
        /// Runs only when the session has a name. If the settings store no longer has a
        /// configuration with that name, the session switches to the server's default ID before the
        /// picker is updated and the settings are reloaded.
        /// </summary>
        public virtual void ReloadConfiguration()
        {
            if (Session().GetName() != null)
            {
                ClientConfiguration u = AppDelegate.SettingsStore().GetClientConfiguration(Session().GetName());
                if (u == null)
                {
                    Session().SetName(AppDelegate.PingServer().GetDefaultConfigID());
                }

                ApplyClientConfiguration();
                ReloadSettings();
            }
        }

        public void ApplyClientConfiguration()
        {
            ControlPanel().SelectionPicker.SelectItemByName(Session().GetName());
        }

        public void SetTraceInterval(long u)
        {
            ControlPanel().RefreshClientLabelAsync(u);
        }

        protected void OnDisplayRefresh()
        {
            GridTableView().RedrawLatencyCellBackgrounds();
            ContentView().RedrawGraphs();
        }

        protected void UpdateTargetHistory()
        {
            // The control panel receives the platform config's history list object itself.
            List<string> u = AppDelegate.PlatformConfig().TargetHistoryList;
            ControlPanel().IntervalInput.SetHistory(u);
        }

        protected void RemoveTargetFromHistory(string u)
        {
            List<string> b = AppDelegate.PlatformConfig().TargetHistoryList;
            // Matching ignores case and only the first match is removed. For example, with history
            // ["Host.A", "b"] and input "host.a", index 0 is removed and the settings file is
            // saved. If there is no match, nothing changes or is saved.
            int a = b.FindIndex(v => v.Equals(u, StringComparison.InvariantCultureIgnoreCase));
            if (a > -1)
            {
                b.RemoveAt(a);
                ControlPanel().IntervalInput.SetHistory(b);
                AppDelegate.PlatformConfig().TargetHistoryList = b;
                AppDelegate.SaveSettingsFile();
            }
        }

        /// <summary>
        /// Moves the target to the front as the most recent entry. With history ["a", "B"] and
        /// target "b", "B" is removed and "b" is inserted, giving ["b", "a"]. The settings file is
        /// saved every time. The input's dropdown is not refreshed here; UpdateTargetHistory does
        /// that when history is requested.
        /// </summary>
        protected void AddTargetToHistory(Caching.TargetResolver u)
        {
            List<string> c = AppDelegate.PlatformConfig().TargetHistoryList;
            int a = c.FindIndex(v => v.Equals(u.F(), StringComparison.InvariantCultureIgnoreCase));
            if (a > -1)
            {
                c.RemoveAt(a);
            }

            c.Insert(0, u.F());
            AppDelegate.PlatformConfig().TargetHistoryList = c;
            AppDelegate.SaveSettingsFile();
        }

        /// <summary>
        /// Re-dispatches itself to the main thread when called from elsewhere, because it touches
        /// the banner and the help popover.
        /// </summary>
        protected void ShowFreeTimegraphLimitation()
        {
            NSThread i = NSThread.Current;
            if (i.IsMainThread == false)
            {
                BeginInvokeOnMainThread(new Action(ShowFreeTimegraphLimitation));
                return;
            }

            ShowFreeWareBanner(StringTable.cP());
            ContextHelp.ShowHelpForView(Strings.FreeTimegraphLimitation, ContentView());
        }

        protected void OnHostChanged(Events.RouteHostEntry u)
        {
            // Rows whose host ID is 0 do not start a trace.
            if (u.Host.HostID != 0)
            {
                RunTrace(u.Host, u.Collector.CollectorID);
            }
        }

        protected virtual void RunTrace(IHost u, string v)
        {
            TargetService().GetTracker(u, v);
        }

        protected virtual bool CanRunTrace(IHost u)
        {
            if (u.IsEmpty())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// For each selected row whose host has a tracker in the registry, the tracker is turned
        /// off and on again. Rows without a tracker are skipped. The suppressed flag is cleared on
        /// every call, whether or not it blocked the reset.
        /// </summary>
        protected void ResetTraceResults(IEnumerable<Events.RouteHostEntry> u)
        {
            if (IsSuppressed() == false)
            {
                foreach (Events.RouteHostEntry w in u)
                {
                    Events.HostLatencyTracker y = TargetService().Find(w.Host);
                    if (y != null)
                    {
                        y.SetIsActive(false);
                        y.SetIsActive(true);
                    }
                }
            }

            SaveTraceFileAsync(false);
        }

        protected void OnMenuItemActivated(object u, EventArgs v)
        {
            AppDelegate.CreateTraceWindow();
        }

        protected virtual void OnTargetChanged(string u)
        {
        }

        protected virtual void OnRefresh()
        {
        }

        /// <summary>
        /// Stores the panel's current interval on the session and as the default trace interval in
        /// the platform config. The settings file is not saved here.
        /// </summary>
        protected virtual void SaveInterval()
        {
            Session().SetInterval(ControlPanel().CurrentInterval);
            AppDelegate.PlatformConfig().DefaultTraceInterval = ControlPanel().CurrentInterval;
        }

        protected virtual void OnIntervalChanged(PromptLabels u)
        {
            // The session's name is taken from the selected label's secondary text.
            // ReloadConfiguration later looks up the configuration by that name.
            Session().SetName(u.GetSecondaryText());
        }

        /// <summary>
        /// Runs each time the menu is about to open, so the enabled state of the reset and close
        /// items follows CanEnableMenu at that moment.
        /// </summary>
        private void UpdateMenuState()
        {
            ControlPanel().StateWatcher.Menu.GetResetItem().Enabled = CanEnableMenu();
            ControlPanel().StateWatcher.Menu.GetCloseItem().Enabled = CanEnableMenu();
        }

        protected virtual bool CanEnableMenu()
        {
            return true;
        }

        protected virtual void OnTargetInputChanged(string u)
        {
        }

        /// <summary>
        /// When the user closes the window and the minimize-on-close setting is on, the window is
        /// minimized instead. A programmatic Close sets IsClosing, so it always takes the closing
        /// path.
        /// </summary>
        protected void OnWindowClosing()
        {
            if (IsClosing == false && AppDelegate.GeneralSettings().MinimizeWhenWindowClosed)
            {
                Window.PerformMiniaturize(Window);
                return;
            }

            // Confirmation is skipped and this handler is removed before closing, so the
            // Window.Close call below does not ask again or re-enter this method.
            Window.Delegate.SetSkipConfirmation(true);
            Window.Delegate.RemoveShouldCloseHandler(new Action(OnWindowClosing));
            OnClosed();
            Window.Close();
            base.Close();
        }

        protected virtual void OnClosed()
        {
        }

        /// <summary>
        /// Marks the close as programmatic and asks the window to close. If it is still visible
        /// afterwards, the closing path is run directly. The two checks then throw, with the
        /// controller's type name appended, if the window is still visible or its delegate has not
        /// recorded the close.
        /// </summary>
        public override void Close()
        {
            IsClosing = true;
            Window.PerformClose(this);
            if (Window.IsVisible == true)
            {
                OnWindowClosing();
            }

            if (Window.IsVisible == true)
            {
                throw new Exception(StringTable.cp() + GetType());
            }

            if (Window.Delegate.IsClosed() == false)
            {
                throw new Exception(StringTable.cQ() + GetType());
            }
        }

        public void PreventSleep()
        {
            // Shows the notice sheet at most once. A repeated call while it is shown does nothing,
            // and AllowSleep hides it and clears the field.
            if (noticeSheet == null)
            {
                noticeSheet = new NoticeSheet();
                noticeSheet.ShowSheet(Window);
            }
        }

        public void AllowSleep()
        {
            if (noticeSheet != null)
            {
                noticeSheet.HideSheet();
                noticeSheet = null;
            }
        }

        public void ToggleFullScreen()
        {
            SetFullScreen(!IsFullScreen());
        }

        public bool IsFullScreen()
        {
            NSWindowStyle a = Window.StyleMask;
            if (a.HasFlag(NSWindowStyle.FullScreenWindow))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Changes nothing if the window is already in the requested state. Entering sets
        /// FullScreenPrimary before toggling; leaving toggles first and then clears the collection
        /// behavior.
        /// </summary>
        public void SetFullScreen(bool u)
        {
            if (u == true && IsFullScreen() == false)
            {
                Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenPrimary;
                Window.ToggleFullScreen(this);
            }

            if (u == false && IsFullScreen() == true)
            {
                Window.ToggleFullScreen(this);
                Window.CollectionBehavior = 0;
            }
        }

        public void RefreshAll()
        {
            ControlPanel().LatencyPanel.RefreshLabels();
            GridTableView().RedrawLatencyCellBackgrounds();
            ContentView().RefreshGraphs();
        }

        public void ShowFreeWareBanner(string u)
        {
            NSThread i = NSThread.Current;
            if (i.IsMainThread == false)
            {
                BeginInvokeOnMainThread(new Action(() => ShowFreeWareBanner(u)));
                return;
            }

            // Each step is null-conditional, so nothing is shown if the accessory, its view or the
            // banner does not exist yet.
            TitlebarAccessory()?.View?.FreeWareBanner?.NavigateTo(u);
        }

        public void ShowHistoryAnalysisNag()
        {
            NSThread i = NSThread.Current;
            if (i.IsMainThread == false)
            {
                BeginInvokeOnMainThread(new Action(ShowHistoryAnalysisNag));
                return;
            }

            ShowFreeWareBanner(StringTable.aY());

            ContextHelp.ShowHelpForView(Strings.TimeGraphHistoryAnalysisNag, ContentView());
        }

        public void RefreshAgentState()
        {
            // After moving to the main thread, the client dropdown is rebuilt and content
            // deactivated when HandleDefaultConfig returns true, and cleared otherwise. In both
            // cases the agent column is updated.
            if (NSThread.IsMain == false)
            {
                BeginInvokeOnMainThread(new Action(RefreshAgentState));
                return;
            }

            if (AppDelegate.Instance().HandleDefaultConfig())
            {
                ControlPanel().BuildClientDropdown();
                DeactivateContent();
            }
            else
            {
                ControlPanel().ClearClientDropdown();
            }

            GridTableView().UpdateAgentColumn();
        }

        private Task<bool> ShowDnsLookupSheetAsync(CancellationTokenSource u, string v)
        {
            // The sheet receives a 500 ms span, the token source that can dismiss it, and one
            // cancel button whose value is true.
            Task<bool> w = AlertDialog.ShowTimedSheetAsync<bool>(TimeSpan.FromMilliseconds(500), Window, u, NSAlertStyle.Informational, Strings.DnsLookingUpTitle, Strings.DnsLookingUpMessage + v, new NamedValue<bool>[] { NamedValue<bool>.Create(Strings.DnsCancelLookup, true) });
            return w;
        }

        /// <summary>
        /// Races the DNS lookup against the lookup sheet. If the lookup finishes first, the token
        /// source is cancelled to dismiss the sheet and the address is returned. If the sheet
        /// completes first, null is returned and the lookup's result is ignored.
        /// </summary>
        public async Task<IPAddress> ResolveAddressAsync(Caching.TargetResolver u)
        {
            CancellationTokenSource v = new CancellationTokenSource();
            Task<IPAddress> w = Events.AddressResolver.ResolveAsync(new Caching.DnsResolver(), u);
            Task<bool> x = ShowDnsLookupSheetAsync(v, u.F());
            IPAddress y = null;
            Task z = await Task.WhenAny(w, x);
            if (z == w)
            {
                v.Cancel();
                y = await w;
            }

            return y;
        }

        [Foundation.Action("searchTextChanged:")]
        public async void OnSearchFieldChanged(NSObject u)
        {
            try
            {
                ICollector y = null;
                if (this is SummaryWindowController)
                {
                    Controls.ViewExtensions.ClearSelection(GridTableView());
                }

                EscapeAwareSearchField x = u as EscapeAwareSearchField;
                Session().TryGetCollector(x.StringValue, out y);

                if (y != null)
                {
                    if (this is SummaryWindowController z)
                    {
                        ReadOnlyCollection<ISummaryItem> aa = z.ViewModel.GetEntries();
                        // The row is matched by collector ID, then selected without extending the
                        // selection and scrolled into view.
                        GridRowView ab = GridTableView().Rows.FirstOrDefault(ac => ac.GetRowData().Collector.CollectorID == y.CollectorID);
                        int ad = GridTableView().Rows.IndexOf(ab);
                        GridTableView().SelectRow(ad, false);
                        GridTableView().ScrollRowToVisible(ad);
                    }

                    return;
                }

                // CreateCollectorAsync fills this list with the windows involved. The list is
                // reversed before the windows are shown.
                List<TraceWindowController2> ah = new List<TraceWindowController2>();
                ICollector ae = await AppDelegate.CreateCollectorAsync(x.StringValue, ah);

                ah.Reverse();
                foreach (TraceWindowController2 ai in ah)
                {
                    ai.ShowWindow(null);
                    if (ai is SummaryWindowController al)
                    {
                        ReadOnlyCollection<ISummaryItem> am = al.ViewModel.GetEntries();
                        GridRowView an = ai.GridTableView().Rows.FirstOrDefault(ao => ao.GetRowData().Collector.CollectorID == ae.CollectorID);
                        int ap = ai.GridTableView().Rows.IndexOf(an);
                        ai.GridTableView().SelectRow(ap, false);
                        ai.GridTableView().ScrollRowToVisible(ap);
                    }
                }

                // If no window was reported, this string is appended to the search text and this
                // window is shown again.
                if (ah.Any() == false)
                {
                    x.StringValue += StringTable.GetString726();
                    ShowWindow(Window);
                }
            }
            catch (Exception ex)
            {
                ExceptionReporter.Current.ShowExceptionDialog(ex);
            }
        }

        /// <summary>
        /// Reads the selected graph through the shell window's controller and casts it to int for
        /// the host registry callback.
        /// </summary>
        private int GetSelectedGraphIndex()
        {
            return (int)ShellWindow().Controller().StatusBarModel().GetView().GetSelectedGraphIndex();
        }


        private TraceWindow shellWindow;

        /// <summary>
        /// Callbacks run once at the end of HandleWindowClosed. Released and ReleasedRemove change
        /// this field with compare-exchange.
        /// </summary>
        private Action<TraceWindowController2> released;

        private TitlebarAccessoryController titlebarAccessory;

        private ControlPanelController controlPanel;

        private Events.SessionBase session;

        /// <summary>
        /// Set by Close so that OnWindowClosing closes the window instead of minimizing it.
        /// </summary>
        protected bool IsClosing;

        private bool suppressed;

        /// <summary>
        /// Set at the start of HandleWindowClosed. The main-thread wrappers check it to drop queued
        /// actions.
        /// </summary>
        protected bool IsClosed;

        /// <summary>
        /// Non-null exactly while the sheet from PreventSleep is shown.
        /// </summary>
        private NoticeSheet noticeSheet;
    }
}
