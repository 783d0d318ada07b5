/*
 * Drives one latency time graph in an AppKit window. It builds a container view whose stacked
 * subviews all draw from one shared graph model, then keeps them in step with a per-host tracker.
 * LoadView creates the subviews and wires the tracker events, and each handler posts its redraw or
 * layout work onto the main thread. Window changes are capped by license tier. The context menu
 * offers hide, reset focus, per-tier interval presets and comment actions. Comment changes are not
 * stored here; they are handed to the UpdateCommentRequest delegate, which must be set before any
 * comment action runs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Chronic;
using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel.Settings;
using Seldevel.Licensing;
using Seldevel.ViewModel;
using Seldevel.Model;
using Seldevel.Utils;
using Controls;
using ViewExtensions = Controls.ViewExtensions;
using AppUi;
using Menus;
using AppShell;
using Ui;
using AlertLog.Views;
using App.Platform;
using a;

namespace PingPlotter.Mac
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TimeGraphController : NSViewController
    {
        /// <summary>
        /// Marker subclass with no behaviour of its own: Menu_WillOpen finds earlier interval
        /// entries by this type and removes them before inserting fresh ones.
        /// </summary>
        private class IntervalMenuOption : ActivatableMenuItem
        {
            public IntervalMenuOption(string title) : base(title)
            {
            }
        }

        private Events.HostLatencyTracker _timeGraphVM;
        /// <summary>
        /// Shared graph model built from the display settings and tracker; every subview created in
        /// LoadView receives this same instance.
        /// </summary>
        private Assets.LatencyGraph _backing;
        private TimeGraphContextMenu contextMenu;
        public readonly DisplaySettings DisplaySettings;

        public Events.HostLatencyTracker TimeGraphVM
        {
            get { return _timeGraphVM; }
            private set { _timeGraphVM = value; }
        }

        /// <summary>
        /// Only when true does the context menu keep its export item; Menu_WillOpen hides it
        /// otherwise.
        /// </summary>
        public bool ForSummary { get; set; }

        [global::System.Reflection.Obfuscation(Exclude = true)]
        public new TimeGraphContainerView View
        {
            // Casts the base view, so if any other NSView type is assigned, reading this property
            // throws InvalidCastException.
            get { return (TimeGraphContainerView)base.View; }
            set { base.View = value; }
        }

        /// <summary>
        /// Raised in View_LeftClick without a null check, so a subscriber must be attached before
        /// the first click.
        /// </summary>
        public event ProgressHandler TimeGraphSelected;
        /// <summary>
        /// Public delegate rather than an event; the comment handlers call it only after
        /// CheckCommentHandlerSet confirms it is set.
        /// </summary>
        public CommentActionHandler UpdateCommentRequest;

        public TimeGraphController(Events.HostLatencyTracker tgvm, DisplaySettings displaySettings)
        {
            DisplaySettings = displaySettings;
            TimeGraphVM = tgvm;

            // Invoking a combined Func<bool> returns only the last delegate's result, so the
            // tracker's predicate answers with this lambda. The lambda reads _backing only when it
            // runs, after the constructor has assigned it. Example: base height 200, hide height
            // 50 and general height 120 give 150 > 120, so a Professional license with jitter
            // graphs shown yields true.
            tgvm.SetDisplayPredicate((Func<bool>)Delegate.Combine(tgvm.GetDisplayPredicate(), new Func<bool>(delegate
            {
                return
                    (
                        (AppDelegate.CurrentLicense().EffectiveMode == LicenseStatusMode.Professional) &&
                        (DisplaySettings.ShowJitterGraphs) &&
                        ((_backing.GetBasicTimeGraphHeight() - (nfloat)DisplaySettings.JitterHideHeight) > (nfloat)AppDelegate.GeneralSettings().TimeGraphHeight)
                    );
            })));

            _backing = new Assets.LatencyGraph(displaySettings, tgvm, GetNativeScreenScale, GetPlotElementsPerPoint);
        }

        /// <summary>
        /// Both callbacks report a fixed factor of 1 to the graph model.
        /// </summary>
        private float GetNativeScreenScale()
        {
            return 1f;
        }

        private float GetPlotElementsPerPoint()
        {
            return 1f;
        }

        public override void LoadView()
        {
            // The subviews below are added in order, and AppKit draws later subviews above earlier
            // ones, so the time scale sits lowest and the comment markers sit on top.
            View = new TimeGraphContainerView(TimeGraphVM, _backing);

            View.AddZoomed(View_Zoomed);
            View.AddDragged(View_Dragged);
            View.AddDateDoubleClicked(View_Focused);
            View.AddDateRightClicked(View_RightClick);
            View.AddMouseDownClicked(View_LeftClick);

            View.SetTimeScale(new TimeGraphPlotView(View, TimeGraphVM, _backing));
            View.AddSubview(View.GetTimeScale());

            View.SetHoverLayer(new GraphLabelView(View, TimeGraphVM, _backing));
            View.AddSubview(View.GetHoverLayer());

            View.SetRuler(new TimeGraphHoverView(View, TimeGraphVM, _backing));
            View.AddSubview(View.GetRuler());

            View.SetGridModel(new JitterGraphView(View, TimeGraphVM, _backing));
            View.AddSubview(View.GetGridModel());

            // A change in the jitter scale only forces the overlay to redraw.
            View.GetGridModel().ScaleChanged += JitterView_HighestJitterChanged;

            View.SetScrollbar(new QuickLiveScrollButton(View, TimeGraphVM, _backing));
            View.AddSubview(View.GetScrollbar());
            View.GetScrollbar().Clicked += View_QuickLiveScrollView_Clicked;

            View.FocusView = new TimeGraphFocusView(View, TimeGraphVM, _backing);
            View.AddSubview(View.FocusView);

            View.SetOverlay(new LatencyGraphView(View, TimeGraphVM, _backing));
            // Clicks on the overlay open the container's context menu.
            View.GetOverlay().ClickHandler += View.ShowContextMenu;
            View.AddSubview(View.GetOverlay());

            View.SetCommentMarkers(new CommentMarkerView(View, TimeGraphVM, _backing));
            View.AddSubview(View.GetCommentMarkers());

            // Runs after every subview exists, because the handlers read the subviews and
            // SetupContextMenu assigns View.Menu.
            SetupEventHandlers();
            SetupContextMenu();
        }

        private void JitterView_HighestJitterChanged()
        {
            ViewExtensions.MarkNeedsDisplay(View.GetOverlay());
        }

        private void SetupEventHandlers()
        {
            // AppKit views are updated on the main thread, so this handler and the tracker
            // handlers below post their work there.
            _backing.settings.Changed += (delegate (DisplaySettings settings)
            {
                BeginInvokeOnMainThread(() =>
                {
                    View.NeedsLayout = true;
                    View.GetGridModel().Layout();
                });
            });

            TimeGraphVM.AddWindowChanged(TimeGraphVM_OnDisplayTemporalChange);

            // When the resolved state changes, the focus and overlay layers are redrawn and the
            // live-scroll button's enabled state is recomputed.
            _timeGraphVM.GetState().ResolvedChanged += (() =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    ViewExtensions.MarkNeedsDisplay(View.FocusView);
                    ViewExtensions.MarkNeedsDisplay(View.GetOverlay());
                    UpdateQuickLiveScroller();
                });
            });

            _timeGraphVM.AddLatencyChanged((float maxLatency) =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    // Sizes the y-axis gutter to fit the rounded scale label. Example: 123.456
                    // becomes "123.46"; a measured width of 30 plus 3 gives 33. The gutter is at
                    // least 20 points and only ever widens, never shrinks.
                    var str = Math.Round((double)View.GetOverlay().GetSampleTimeScale(), 2).ToString();
                    var ySize = View.GetOverlay().Measurer.Measure(str).Width + 3;
                    var ySize2 = Math.Ceiling(Math.Max((double)ySize, 20.0));
                    if (ySize2 > View.padding.MinWidth)
                    {
                        View.padding.MinWidth = ySize2;
                        View.NeedsLayout = true;
                    }

                    ViewExtensions.MarkNeedsDisplay(View.GetHoverLayer());
                    ViewExtensions.MarkNeedsDisplay(View.GetOverlay());
                });
            });

            // New bucket data affects only the ruler and jitter layers; host moves affect the
            // overlay; a flush affects the comment markers.
            _timeGraphVM.AddBucketsUpdated((int hostID) =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    ViewExtensions.MarkNeedsDisplay(View.GetRuler());
                    ViewExtensions.MarkNeedsDisplay(View.GetGridModel());
                });
            });

            _timeGraphVM.AddHostPositionChanged((int hopNumber, IHost host) =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    ViewExtensions.MarkNeedsDisplay(View.GetOverlay());
                });
            });


            _timeGraphVM.AddFlushed(() =>
            {
                BeginInvokeOnMainThread(() =>
                {
                    ViewExtensions.MarkNeedsDisplay(View.GetCommentMarkers());
                });
            });

            _timeGraphVM.AddBusyChanged((bool isLoading) =>
            {
                BeginInvokeOnMainThread(() =>
                {

                });
            });

            // Activation changes show or hide the time scale through
            // TimeGraphVM_IsHighlightedChanged.
            _timeGraphVM.AddActiveChanged(TimeGraphVM_IsHighlightedChanged);
        }

        private void TimeGraphVM_IsHighlightedChanged(Events.HostLatencyTracker tgvm)
        {
            // The time scale is hidden while this graph is active and shown again when it becomes
            // inactive.
            if (tgvm.GetIsActive())
            {
                View.GetTimeScale().HideAnimated();
            }
            else
            {
                View.GetTimeScale().ShowAnimated();
            }
        }

        private void UpdateQuickLiveScroller()
        {
            BeginInvokeOnMainThread(() =>
            {
                // Enabled when the graph is not live or is anchored. A live graph in any mode
                // other than Anchored disables the button.
                View.GetScrollbar().SetEnabled(!TimeGraphVM.GetState().IsLive || TimeGraphVM.GetState().Mode == Events.TimeWindow.TimeWindowMode.Anchored);
            });
        }

        private void TimeGraphVM_OnDisplayTemporalChange(Events.HostLatencyTracker sender, DateTime ViewRightTime, TimeSpan ViewPeriod)
        {
            // Caps the visible window by license: Free at 10 minutes, Standard at 48 hours and Pro
            // at 7 days. Any longer window is cut back to the cap.
            if (AppDelegate.CurrentLicense().EffectiveMode == LicenseStatusMode.Free)
            {
                // A non-live graph under a Free license is pulled back through ActivateIfPending.
                if (!TimeGraphVM.GetState().IsLive)
                {
                    TimeGraphVM.ActivateIfPending();
                }

                if (TimeGraphVM.GetWindow().TotalMinutes > 10.0)
                {
                    BeginInvokeOnMainThread(() =>
                    {
                        // The help popup is anchored at the screen point of the view's centre.
                        var p = View.Window.ConvertRectToScreen(new CGRect(View.Bounds.GetMidX(), View.Bounds.GetMidY(), 0, 0)).Location;
                        ContextHelp.ShowHelp(LocalizationResources.Strings.TimeGraphHistoryAnalysisNag, p);
                    });
                    AppDelegate.UsageTracker()?.TrackEvent(StringTable.GetNagEventName());

                    TimeGraphVM.SetWindow(TimeSpan.FromMinutes(10.0));
                }
            }
            else if (
                // Trial mode
                AppDelegate.CurrentLicense().EffectiveMode == 
                    LicenseStatusMode.Standard)
            {
                if (TimeGraphVM.GetWindow().TotalHours > 48.0)
                {
                    TimeGraphVM.SetWindow(TimeSpan.FromHours(48.0));
                }
            }
            else if (AppDelegate.CurrentLicense().IsProMode())
            {
                if (TimeGraphVM.GetWindow().TotalDays > 7.0)
                {
                    TimeGraphVM.SetWindow(TimeSpan.FromDays(7.0));
                }
            }

            // A window change moves every time-based layer, so all six are redrawn.
            BeginInvokeOnMainThread(() =>
            {
                ViewExtensions.MarkNeedsDisplay(View.GetHoverLayer());
                ViewExtensions.MarkNeedsDisplay(View.GetCommentMarkers());
                ViewExtensions.MarkNeedsDisplay(View.GetGridModel());
                ViewExtensions.MarkNeedsDisplay(View.GetRuler());
                ViewExtensions.MarkNeedsDisplay(View.FocusView);
                ViewExtensions.MarkNeedsDisplay(View.GetOverlay());
            });

            UpdateQuickLiveScroller();
        }

        private void SetupContextMenu()
        {
            contextMenu = new TimeGraphContextMenu();

            contextMenu.GetMenu().AddWillOpen(Menu_WillOpen);
            contextMenu.GetHideGraphItem().Activated += ContextMenu_HideGraph_Activated;
            contextMenu.GetResetFocusItem().Activated += ContextMenu_ResetFocus_Activated;
            // The zoom, pan, reset-zoom and export items are bound to comment creation, editing,
            // deletion and opening the trace window respectively.
            contextMenu.GetZoomItem().Activated += CreateComment_Activated;
            contextMenu.GetPanItem().Activated += EditComment_Activated;
            contextMenu.GetResetZoomItem().Activated += DeleteComment_Activated;
            contextMenu.GetExportItem().Activated += ShowTraceWindow_Activated;

            View.Menu = contextMenu.GetMenu();
        }

        private IComment _lastContextComment;

        private void Menu_WillOpen()
        {
            // Converts 20 points of plot width into minutes. Example: a 10-minute window over 600
            // points gives 10 / 600 × 20 ≈ 0.33 minutes, so a comment within about 20 seconds of
            // the pointer is matched.
            double contextTimeToMsFactor = TimeGraphVM.GetWindow().TotalMinutes / (double)View.GetPlotArea().Width * 20.0;
            // The edit and delete handlers act on the comment stored here, which is captured each
            // time the menu opens.
            _lastContextComment = TimeGraphVM.FindCommentWithinMinutes(View.GetPointerTime(), contextTimeToMsFactor, true);

            // Edit and delete entries are hidden when no comment lies near the pointer, so those
            // handlers run only with a non-null comment.
            contextMenu.GetPanItem().Hidden = _lastContextComment == null;
            contextMenu.GetResetZoomItem().Hidden = _lastContextComment == null;

            string[] periods;

            // Preset intervals come from a '|'-separated localized list chosen by license tier;
            // any tier other than Free or Standard uses the Pro list.
            if (AppDelegate.CurrentLicense().IsFreeMode())
            {
                periods = LocalizationResources.Strings.TimeGraphPresetIntervalsFree.Split('|');
            }
            else if (AppDelegate.CurrentLicense().IsStdMode())
            {
                periods = LocalizationResources.Strings.TimeGraphPresetIntervalsStandard.Split('|');
            }
            else
            {
                periods = LocalizationResources.Strings.TimeGraphPresetIntervalsPro.Split('|');
            }

            if (!ForSummary)
            {
                contextMenu.GetExportItem().Hidden = true;
            }

            // Each preset label is parsed into a TimeSpan; spans[i] stays paired with periods[i]
            // by index.
            var spans = periods.Select((string s) => TimeSpanParser.TimeSpanFromString(s)).ToArray();

            // Removal walks backwards so that deleting an item does not shift the indexes still to
            // be visited.
            for (int i = contextMenu.GetMenu().Items.Length - 1; i >= 0; i--)
            {
                if (contextMenu.GetMenu().ItemAt(i) is IntervalMenuOption)
                {
                    contextMenu.GetMenu().RemoveItemAt(i);
                }
            }

            for (int i = 0; i < spans.Length; i++)
            {
                // Declared inside the loop, so each item's click closure captures its own
                // interval.
                var interval = spans[i];

                var item = new IntervalMenuOption(periods[i]);

                // The preset matching the current window is shown with a check mark.
                if (interval == TimeGraphVM.GetWindow())
                {
                    item.State = NSCellStateValue.On;
                }

                item.Activated += ((object sender, EventArgs e) => ContextMenu_IntervalClicked(interval));
                // Presets are inserted starting at index 2, after the first two menu items, in
                // list order.
                contextMenu.GetMenu().InsertItem(item, 2 + i);
            }
        }

        private void DeleteComment_Activated(object sender, EventArgs e)
        {
            CheckCommentHandlerSet();
            // Deletes the comment captured when the menu opened.
            UpdateCommentRequest(TimeGraphVM.GetCollector(), _lastContextComment, CommentAction.Delete);
        }

        private void CheckCommentHandlerSet()
        {
            if (UpdateCommentRequest == null)
            {
                // Fails loudly rather than invoking a null delegate.
                throw new Exception(StringTable.GetCommentHandlerMissingText());
            }
        }

        private void ShowTraceWindow_Activated(object sender, EventArgs e)
        {
            // Opens the trace window keyed by this tracker's collector ID.
            var traceKey = TimeGraphVM.GetCollector().CollectorID;
            AppDelegate.OpenTraceWindow(traceKey, null, true);
        }

        private async void EditComment_Activated(object sender, EventArgs e)
        {
            try
            {
                // The dialog shows and edits local time; the result is stored back in UTC. If the
                // dialog is cancelled, the await throws before the comment is modified.
                var updatedTimeComment = await ShowCommentWindow(_lastContextComment.Date.ToLocalTime(), _lastContextComment.Text);
                // The comment object is changed in place before the update request is sent.
                _lastContextComment.Date = updatedTimeComment.Item1.ToUniversalTime();
                _lastContextComment.Text = updatedTimeComment.Item2;

                CheckCommentHandlerSet();
                UpdateCommentRequest(TimeGraphVM.GetCollector(), _lastContextComment, CommentAction.Update);
            }
            catch (OperationCanceledException)
            {
                // nothing to do.. user cancelled
            }
        }

        private async void CreateComment_Activated(object sender, EventArgs e)
        {
            var rightClickDate = View.GetPointerTime();
            // Drops sub-second ticks. Example: 12:00:05.750 becomes 12:00:05.
            rightClickDate = rightClickDate.AddTicks(-(rightClickDate.Ticks % TimeSpan.TicksPerSecond));
            try
            {
                // The OperationCanceledException thrown by ShowCommentWindow on cancel is caught
                // below, so no comment is created.
                var timeComment = await ShowCommentWindow(rightClickDate.ToLocalTime());
                // convert from local time from control, to recorded time
                var comment = new IcmpSockets.Comment(timeComment.Item1.ToUniversalTime(), timeComment.Item2);
                CheckCommentHandlerSet();
                UpdateCommentRequest(TimeGraphVM.GetCollector(), comment, CommentAction.Create);
            }
            catch (OperationCanceledException)
            {
                // nothing to do.. user cancelled..
            }
        }

        /// <summary>
        /// Shows a sheet with time and comment fields and returns the parsed time and text.
        /// Cancelling throws OperationCanceledException, and invalid input keeps the sheet open
        /// until the user fixes it or cancels.
        /// </summary>
        private async Task<Tuple<DateTime, string>> ShowCommentWindow(DateTime date, string comment = null)
        {
            bool cancel;
            DateTime? result;
            string commentText;

            do
            {
                var view = new FlippedView(new CGRect(0, 0, 400, 60));

                var timeLabel = new CommentLabelView(StringTable.GetString574());
                view.AddSubview(timeLabel);

                var commentLabel = new CommentLabelView(StringTable.GetString575());
                view.AddSubview(commentLabel);

                NSTextField timeField = new NSTextField();
                timeField.StringValue = date.ToString();
                view.AddSubview(timeField);

                var commentField = new NSTextField { StringValue = comment ?? String.Empty };
                view.AddSubview(commentField);

                // Right-aligns the time label with the comment label by placing its right edge at
                // 11 plus the comment label's width.
                timeLabel.SetFrameOrigin(
                    new CGPoint(
                        (11 + commentLabel.FittingSize.Width) - timeLabel.FittingSize.Width, 6.0f));

                commentLabel.SetFrameOrigin(new CGPoint(11f, timeLabel.Frame.Bottom + 14.0f));

                // Each field starts 5 points right of its label and stretches to 20 points from
                // the view's right edge. The comment field copies the time field's size.
                timeField.Frame =
                    new CGRect((timeLabel.Frame.Right) + 5.0f, timeLabel.Frame.Y - 2,
                        view.Frame.Width - timeLabel.Frame.Right - 20.0f,
                        22.0f);

                commentField.Frame =
                    new CGRect((commentLabel.Frame.Right) + 5.0f, commentLabel.Frame.Y - 2,
                        timeField.Frame.Width,
                        timeField.Frame.Height);

                var commentSheet = new SheetDialog<bool>(View.Window, view, StringTable.GetString576());
                // Whenever the sheet is dismissed, keyboard focus moves to the comment field.
                commentSheet.Dismissed += () =>
                {
                    commentField.BecomeFirstResponder();
                };

                result = null;
                commentText = null;

                // Return in either field accepts the sheet as if OK were pressed, and Escape
                // cancels through the sheet's cancellation source.
                var eventHandler = new SelectorCommandDelegate();
                commentField.Delegate = eventHandler;
                timeField.Delegate = eventHandler;
                eventHandler.NewlineRequested += () => commentSheet.SetResult(true);
                eventHandler.CancelRequested += () => commentSheet.CancelSource.Cancel();

                while (commentSheet.CancelSource == null || !commentSheet.CancelSource.IsCancellationRequested)
                {
                    var cancelledTask = await commentSheet.ShowAsync(StringTable.GetOkText(), false, new NamedValue<bool>[] { NamedValue<bool>.Create(StringTable.GetCancelText(), true) });
                    // A false result from the sheet is treated as cancel, which closes the sheet
                    // and aborts with OperationCanceledException.
                    cancel = !cancelledTask;

                    if (cancel)
                    {
                        commentSheet.Close();
                        throw new OperationCanceledException();
                    }
                    var parser = new Parser();
                    // The time text is parsed by a natural-language date parser, and the start of
                    // the parsed span is used. Unparseable text shows a hint and re-shows the
                    // sheet.
                    result = parser.Parse(timeField.StringValue)?.Start;
                    if (!result.HasValue)
                    {
                        ContextHelp.ShowHelpForView(StringTable.GetString577(), timeField);
                        continue;
                    }

                    commentText = commentField.StringValue;
                    // Blank or whitespace-only comment text is rejected in the same way.
                    if (string.IsNullOrWhiteSpace(commentText))
                    {
                        ContextHelp.ShowHelpForView(StringTable.GetString578(), commentField);
                        continue;
                    }
                    commentSheet.Close();
                    break;
                }
            } while (false);

            // Reached after the loop breaks with both values validated.
            return Tuple.Create(result.Value, commentText);
        }

        private void ContextMenu_IntervalClicked(TimeSpan interval)
        {
            // get left/right timestamps before selecting a new interval, so we can zoom in/out to center of the X axis
            nfloat x = View.XAtTime(View.GetPointerTime());
            // Fraction of the plot lying right of the pointer. Example: on 500 points with the
            // pointer at x = 400 this is 0.2.
            nfloat percentIntoWindow = 1.0f - x / View.GetPlotArea().Width;
            // With a 60-minute window and 0.2, this is the start time minus 12 minutes. Choosing a
            // 30-minute interval then adds 6 minutes, giving the start time minus 6 minutes, which
            // is clamped before use.
            DateTime currentIntervalLeftTime = TimeGraphVM.GetStartTime() - TimeSpan.FromMilliseconds((double)percentIntoWindow * TimeGraphVM.GetWindow().TotalMilliseconds);
            DateTime newIntervalLeftTime = currentIntervalLeftTime + TimeSpan.FromMilliseconds(interval.TotalMilliseconds * (double)percentIntoWindow);
            newIntervalLeftTime = TimeGraphVM.ClampTimestamp(newIntervalLeftTime);
            // The new window is applied first, and the computed start time is applied only when
            // the graph is not live.
            TimeGraphVM.SetWindow(interval);
            if (TimeGraphVM.GetState().IsLive == false)
            {
                TimeGraphVM.SetStartTime(newIntervalLeftTime);
            }
        }

        private void ContextMenu_ResetFocus_Activated(object sender, EventArgs e)
        {
            // Reset focus behaves exactly like pressing the live-scroll button.
            View_QuickLiveScrollView_Clicked();
        }

        private void ContextMenu_HideGraph_Activated(object sender, EventArgs e)
        {
            // Hide is passed straight to the tracker.
            TimeGraphVM.Hide();
        }

        private void View_QuickLiveScrollView_Clicked()
        {
            InvokeOnMainThread(() =>
            {
                // Runs synchronously on the main thread. If the window's content view is not a
                // trace window content view or has no time slider, nothing changes there.
                var contentView = this.View?.Window?.ContentView as BaseTraceWindowContentView;
                if (contentView?.TimeSliderView != null)
                {
                    var timeSliderView = contentView.TimeSliderView;
                    timeSliderView.Slider.UpdateView = true;
                    // Moves the slider to the current UTC time as a Unix timestamp and marks it
                    // for reset.
                    timeSliderView.Slider.DoubleValue = DateTime.UtcNow.ToUnixTime();
                    timeSliderView.Slider.ResetPending = true;
                }
            });
            // The tracker is re-activated after the slider update has finished.
            TimeGraphVM.ActivateIfPending();
        }
        private void View_Focused(DateTime date)
        {
            // Under a Free license a double-click only records a nag event and switches the window
            // to Offset mode; other licenses refresh at the clicked date.
            if (AppDelegate.CurrentLicense().IsFreeMode())
            {
                AppDelegate.UsageTracker()?.TrackEvent(StringTable.GetNagEventName());
                TimeGraphVM.GetState().Mode = Events.TimeWindow.TimeWindowMode.Offset;
            }
            else
            {
                // set 'Frame of Reference' to be the value of the time which set the last mouse down/right click
                TimeGraphVM.RequestRefresh(date);
            }
        }

        private void View_Dragged()
        {
            // Dragging under a Free license records a swipe and switches to Offset mode; other
            // licenses do nothing here.
            if (AppDelegate.CurrentLicense().IsFreeMode())
            {
                AppDelegate.UsageTracker()?.TrackSwipe();
                TimeGraphVM.GetState().Mode = Events.TimeWindow.TimeWindowMode.Offset;
            }
        }

        private void View_Zoomed()
        {
        }

        private void View_RightClick(DateTime rightClickDate)
        {
            // Hands the clicked time, converted to local time, to the context menu.
            contextMenu.SetTimestamp(rightClickDate.ToLocalTime());
        }

        private void View_LeftClick()
        {
            // Setting false first means the value moves from false to true on every click, even
            // when the graph is already active.
            TimeGraphVM.SetIsActive(false);
            TimeGraphVM.SetIsActive(true);

            // Reports the collector's target and the host ID to the TimeGraphSelected subscriber.
            TimeGraphSelected(TimeGraphVM.GetCollector().OriginalTarget, TimeGraphVM.GetHost2().HostID);
        }
    }
}
