/*
 * Provides AppKit controls and views for trace windows: a combo box that keeps a title/value
 * history, a slider that reports value changes, titlebar and content views that lay out a banner,
 * a control panel and a split graph area, and a window delegate that can hold back a close, plus
 * helpers for reporting frozen-UI exceptions and mapping column alignment. The two controls and
 * the window delegate keep handler lists as multicast delegates, grown and shrunk with a
 * compare-exchange retry loop, and invoke them from AppKit overrides such as focus changes, text
 * edits, slider actions and window close. The titlebar controller builds a ControlPanelController
 * when constructed. In LoadView it places that controller's panel view, plus an HTML banner for
 * free or trial licenses, into a BaseTraceWindowTitlebarView, whose Layout stacks them from the
 * top down. The content view accepts file drags and passes the first dropped path to its
 * PP2DragDropped subscribers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CoreGraphics;
using Foundation;
using AppKit;
using LiteHtmlSharp;
using Ui;
using AlertLog.Views;
using Menus;
using Controls;
using App.Platform;
using AppShell;
using PingPlotter.Mac;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.ExceptionManagement;

namespace Menus
{
    /// <summary>
    /// Combo box whose popup list mirrors historyItems, a list of title/value pairs that is
    /// appended and cleared together with the control's own items, so both stay in the same order;
    /// three handler lists are fired from focus changes and text edits.
    /// </summary>
    public class ComboBoxWithHistory : NSComboBox, IControlHost
    {
        /// <summary>
        /// Invoked from ResignFirstResponder, while closedHandlers is invoked from
        /// BecomeFirstResponder and changedHandlers from DidChange and EndEditing.
        /// </summary>
        private ContextHandler<IControlHost> activatedHandlers;
        private ContextHandler<IControlHost> closedHandlers;
        private ContextHandler<ComboBoxWithHistory> changedHandlers;
        private List<HistoryItem> historyItems;

        /// <summary>
        /// Adds d without a lock: reads the current list, combines d into it, and publishes the
        /// result only if the field still holds the list that was read; if another thread changed
        /// it in between, the loop retries on the newer list, so concurrent adds are not lost.
        /// </summary>
        public void AddActivatedHandler(ContextHandler<IControlHost> d)
        {
            ContextHandler<IControlHost> handler = this.activatedHandlers;
            ContextHandler<IControlHost> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<IControlHost> value = (ContextHandler<IControlHost>)System.Delegate.Combine(handler2, d);
                // CompareExchange returns the field's value from before the attempted swap; if
                // that equals handler2, the swap took effect and the loop ends.
                handler = Interlocked.CompareExchange(ref this.activatedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        /// <summary>
        /// Uses the same retry loop as the add methods; Delegate.Remove drops the last occurrence
        /// of d, leaves the list unchanged when d is absent, and yields null once the last handler
        /// is gone.
        /// </summary>
        public void RemoveActivatedHandler(ContextHandler<IControlHost> d)
        {
            ContextHandler<IControlHost> handler = this.activatedHandlers;
            ContextHandler<IControlHost> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<IControlHost> value = (ContextHandler<IControlHost>)System.Delegate.Remove(handler2, d);
                handler = Interlocked.CompareExchange(ref this.activatedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        /// <summary>
        /// Registers a handler in closedHandlers, which BecomeFirstResponder invokes.
        /// </summary>
        public void AddClosedHandler(ContextHandler<IControlHost> d)
        {
            ContextHandler<IControlHost> handler = this.closedHandlers;
            ContextHandler<IControlHost> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<IControlHost> value = (ContextHandler<IControlHost>)System.Delegate.Combine(handler2, d);
                handler = Interlocked.CompareExchange(ref this.closedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        public void RemoveClosedHandler(ContextHandler<IControlHost> d)
        {
            ContextHandler<IControlHost> handler = this.closedHandlers;
            ContextHandler<IControlHost> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<IControlHost> value = (ContextHandler<IControlHost>)System.Delegate.Remove(handler2, d);
                handler = Interlocked.CompareExchange(ref this.closedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        /// <summary>
        /// This overload, chosen by its ComboBoxWithHistory parameter type, adds to changedHandlers
        /// rather than activatedHandlers, so the handler runs on every DidChange and EndEditing.
        /// </summary>
        public void AddActivatedHandler(ContextHandler<ComboBoxWithHistory> d)
        {
            ContextHandler<ComboBoxWithHistory> handler = this.changedHandlers;
            ContextHandler<ComboBoxWithHistory> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<ComboBoxWithHistory> value = (ContextHandler<ComboBoxWithHistory>)System.Delegate.Combine(handler2, d);
                handler = Interlocked.CompareExchange(ref this.changedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        /// <summary>
        /// Removes from changedHandlers; only the parameter type selects this overload over the
        /// IControlHost one.
        /// </summary>
        public void RemoveActivatedHandler(ContextHandler<ComboBoxWithHistory> d)
        {
            ContextHandler<ComboBoxWithHistory> handler = this.changedHandlers;
            ContextHandler<ComboBoxWithHistory> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<ComboBoxWithHistory> value = (ContextHandler<ComboBoxWithHistory>)System.Delegate.Remove(handler2, d);
                handler = Interlocked.CompareExchange(ref this.changedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        /// <summary>
        /// Returns the combo box itself as the NSControl that IControlHost callers work with.
        /// </summary>
        public NSControl GetControl()
        {
            return this;
        }

        /// <summary>
        /// Handlers run before the base call, so they run whether or not AppKit lets the control
        /// give up focus.
        /// </summary>
        public override bool ResignFirstResponder()
        {
            activatedHandlers?.Invoke(this);
            return base.ResignFirstResponder();
        }

        /// <summary>
        /// Fires closedHandlers before AppKit makes the control first responder; they are invoked
        /// even if the base call then refuses.
        /// </summary>
        public override bool BecomeFirstResponder()
        {
            closedHandlers?.Invoke(this);
            return base.BecomeFirstResponder();
        }

        /// <summary>
        /// historyItems must exist before AddItem or ClearItems runs, so it is created here.
        /// </summary>
        public ComboBoxWithHistory()
        {
            historyItems = new List<HistoryItem>();
        }

        /// <summary>
        /// The base processing runs first, so handlers read the updated text.
        /// </summary>
        public override void DidChange(NSNotification notification)
        {
            base.DidChange(notification);
            changedHandlers?.Invoke(this);
        }

        /// <summary>
        /// Skips a pair only when both title and value match an existing entry, so the same title
        /// with a different value becomes a second row. For example, adding ("a","1") twice keeps
        /// one row, and then adding ("a","2") shows "a" twice. Only the title is displayed; the
        /// value is stored only in historyItems.
        /// </summary>
        public void AddItem(string title, string value, bool select)
        {
            if (historyItems.Any((HistoryItem c) => c.GetTitle() == title && c.GetValue() == value)) return;
            NSString val = new NSString(title);
            Add(val);
            HistoryItem item = new HistoryItem();
            item.SetTitle(title);
            item.SetValue(value);
            historyItems.Add(item);
            // Tells the combo box its item count changed and reloads the list, so the new row
            // exists before it is selected.
            NoteNumberOfItemsChanged();
            ReloadData();
            if (select)
            {
                // Selects by the NSString object just added, not by its index.
                Select(val);
            }
        }

        /// <summary>
        /// An index of -1 deselects whichever row is currently selected; any other index goes
        /// straight to SelectItem.
        /// </summary>
        public void SelectIndex(int index)
        {
            if (index == -1)
            {
                DeselectItem(SelectedIndex);
                return;
            }
            SelectItem(index);
        }

        /// <summary>
        /// Clears both the control's items and historyItems so they stay parallel, then refreshes
        /// the list; the text typed in the field is left as it is.
        /// </summary>
        public void ClearItems()
        {
            this.RemoveAll();
            historyItems.Clear();
            this.NoteNumberOfItemsChanged();
            this.ReloadData();
        }

        /// <summary>
        /// Changed handlers run before the base ends editing, so committing text notifies listeners
        /// even when no DidChange arrived.
        /// </summary>
        public override void EndEditing(NSText textObject)
        {
            changedHandlers?.Invoke(this);
            base.EndEditing(textObject);
        }

        /// <summary>
        /// A negative index empties the text field instead of deselecting, so SelectOrClear(-1)
        /// clears the text while SelectIndex(-1) only deselects; indexes of 0 and above go through
        /// SelectIndex.
        /// </summary>
        public void SelectOrClear(int index)
        {
            if (index >= 0)
            {
                SelectIndex(index);
            }
            else
            {
                StringValue = string.Empty;
            }
        }

        /// <summary>
        /// A title/value record kept for each combo item; AddItem compares these pairs when it
        /// checks for duplicates.
        /// </summary>
        private class HistoryItem
        {
            private string title;
            private string value;
            private bool selected;

            public string GetTitle()
            {
                return title;
            }

            public void SetTitle(string newTitle)
            {
                title = newTitle;
            }

            public string GetValue()
            {
                return value;
            }

            public void SetValue(string newValue)
            {
                value = newValue;
            }

            public bool GetSelected()
            {
                return selected;
            }

            public void SetSelected(bool newSelected)
            {
                selected = newSelected;
            }
        }
    }
}
namespace Menus
{
    /// <summary>
    /// Linear slider that reports value changes through changedHandlers, and focus changes through
    /// the same pair of IControlHost handler lists as ComboBoxWithHistory.
    /// </summary>
    public class NotifyingSlider : NSSlider, IControlHost
    {
        private ContextHandler<IControlHost> activatedHandlers;

        private ContextHandler<IControlHost> closedHandlers;

        private ContextHandler<NotifyingSlider> changedHandlers;

        /// <summary>
        /// Lock-free add with the same CompareExchange retry loop as the combo box; a failed swap
        /// retries on the list that another thread installed.
        /// </summary>
        public void AddActivatedHandler(ContextHandler<IControlHost> d)
        {
            ContextHandler<IControlHost> handler = this.activatedHandlers;
            ContextHandler<IControlHost> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<IControlHost> value = (ContextHandler<IControlHost>)Delegate.Combine(handler2, d);
                handler = Interlocked.CompareExchange(ref this.activatedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        /// <summary>
        /// Removes d with the same retry loop; removing a handler that is absent leaves the list as
        /// it was.
        /// </summary>
        public void RemoveActivatedHandler(ContextHandler<IControlHost> d)
        {
            ContextHandler<IControlHost> handler = this.activatedHandlers;
            ContextHandler<IControlHost> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<IControlHost> value = (ContextHandler<IControlHost>)Delegate.Remove(handler2, d);
                handler = Interlocked.CompareExchange(ref this.activatedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        public void AddClosedHandler(ContextHandler<IControlHost> d)
        {
            ContextHandler<IControlHost> handler = this.closedHandlers;
            ContextHandler<IControlHost> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<IControlHost> value = (ContextHandler<IControlHost>)Delegate.Combine(handler2, d);
                handler = Interlocked.CompareExchange(ref this.closedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        public void RemoveClosedHandler(ContextHandler<IControlHost> d)
        {
            ContextHandler<IControlHost> handler = this.closedHandlers;
            ContextHandler<IControlHost> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<IControlHost> value = (ContextHandler<IControlHost>)Delegate.Remove(handler2, d);
                handler = Interlocked.CompareExchange(ref this.closedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        /// <summary>
        /// This overload feeds changedHandlers, which OnActivated invokes on every slider action.
        /// </summary>
        public void AddActivatedHandler(ContextHandler<NotifyingSlider> d)
        {
            ContextHandler<NotifyingSlider> handler = this.changedHandlers;
            ContextHandler<NotifyingSlider> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<NotifyingSlider> value = (ContextHandler<NotifyingSlider>)Delegate.Combine(handler2, d);
                handler = Interlocked.CompareExchange(ref this.changedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        public void RemoveActivatedHandler(ContextHandler<NotifyingSlider> d)
        {
            ContextHandler<NotifyingSlider> handler = this.changedHandlers;
            ContextHandler<NotifyingSlider> handler2;
            do
            {
                handler2 = handler;
                ContextHandler<NotifyingSlider> value = (ContextHandler<NotifyingSlider>)Delegate.Remove(handler2, d);
                handler = Interlocked.CompareExchange(ref this.changedHandlers, value, handler2);
            }
            while (handler != handler2);
        }

        public NSControl GetControl()
        {
            return this;
        }

        /// <summary>
        /// Invokes activatedHandlers as focus leaves, before the base call.
        /// </summary>
        public override bool ResignFirstResponder()
        {
            this.activatedHandlers?.Invoke(this);
            return base.ResignFirstResponder();
        }

        public override bool BecomeFirstResponder()
        {
            this.closedHandlers?.Invoke(this);
            return base.BecomeFirstResponder();
        }

        /// <summary>
        /// Setting Target to the slider itself and subscribing to Activated routes the slider's
        /// action to OnActivated; Continuous makes that action fire repeatedly while the knob is
        /// dragged, not only when it is released.
        /// </summary>
        public NotifyingSlider()
        {
            SliderType = NSSliderType.Linear;
            Target = this;
            Continuous = true;
            Activated += OnActivated;
        }

        private void OnActivated(object sender, EventArgs e)
        {
            this.changedHandlers?.Invoke(this);
        }
    }
}
namespace Ui
{
    /// <summary>
    /// Attaches the current process id to a frozen-UI exception, then passes the exception to the
    /// shared ExceptionReporter.
    /// </summary>
    public static class FrozenExceptionReporter
    {
        public const string ProcessIdKey = "FrozenProcessId";

        public static void ReportFrozen(UIFrozenException exception)
        {
            // Exception.Data.Add throws if the key is already present, so reporting the same
            // exception object a second time fails here, before the second report is made.
            exception.Data.Add(StringTable.N(), NSProcessInfo.ProcessInfo.ProcessIdentifier);
            ExceptionReporter.Current.ReportException(exception);
        }
    }
}
namespace Ui
{
    public static class ColumnAlignmentExtensions
    {
        /// <summary>
        /// Right and Center map directly; Left and any other value map to NSTextAlignment.Left.
        /// </summary>
        public static NSTextAlignment ToTextAlignment(this ColumnAlignment alignment)
        {
            return alignment switch
            {
                ColumnAlignment.Right => NSTextAlignment.Right,
                ColumnAlignment.Center => NSTextAlignment.Center,
                ColumnAlignment.Left => NSTextAlignment.Left,
                _ => NSTextAlignment.Left,
            };
        }
    }
}
namespace Ui
{
    /// <summary>
    /// Titlebar accessory whose view holds the trace window's control panel and, for some licenses,
    /// an HTML banner.
    /// </summary>
    public class TitlebarAccessoryController : NSTitlebarAccessoryViewController
    {
        private ControlPanelController controlPanel;

        public ControlPanelController GetControlPanel()
        {
            return controlPanel;
        }

        private void SetControlPanel(ControlPanelController a)
        {
            controlPanel = a;
        }

        /// <summary>
        /// Casts base.View, so the getter returns null before a view is set and throws
        /// InvalidCastException if a view of another type was assigned.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public new BaseTraceWindowTitlebarView View
        {
            get => (BaseTraceWindowTitlebarView)base.View;
            set => base.View = value;
        }

        /// <summary>
        /// The ControlPanelController is built here, before LoadView, so GetControlPanel works even
        /// before the view is loaded.
        /// </summary>
        public TitlebarAccessoryController(GridType gridType, DisplaySettings displaySettings, Events.TimeWindow appContext)
        {
            SetControlPanel(new ControlPanelController(gridType, displaySettings, appContext));
        }

        /// <summary>
        /// Builds the view tree; when there is a banner it is added before the control panel, and
        /// Layout places it above the panel.
        /// </summary>
        public override void LoadView()
        {
            View = new BaseTraceWindowTitlebarView();
            // The banner is created only for free mode or a trial-sourced license; otherwise
            // FreeWareBanner stays null and Layout starts the panel at y = 0.
            if (AppDelegate.CurrentLicense().IsFreeMode() || AppDelegate.CurrentLicense().Source == Seldevel.Licensing.EntitlementSource.Trial)
            {
                View.FreeWareBanner = new HtmlPanelView();
                View.AddSubview(View.FreeWareBanner);
            }
            View.ControlPanel = GetControlPanel().PanelView;
            View.AddSubview(View.ControlPanel);
        }
    }
}
namespace PingPlotter.Mac
{
    /// <summary>
    /// Titlebar view that stacks an optional banner above a fixed-height control panel and resizes
    /// itself to fit both.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class BaseTraceWindowTitlebarView : NSView
    {
        private ControlPanelView controlPanel;

        private HtmlPanelView freeWareBanner;

        public ControlPanelView ControlPanel
        {
            get => controlPanel;
            set => controlPanel = value;
        }

        public HtmlPanelView FreeWareBanner
        {
            get => freeWareBanner;
            set => freeWareBanner = value;
        }

        /// <summary>
        /// Flipped coordinates put y = 0 at the top, so Layout stacks the children downward.
        /// </summary>
        public override bool IsFlipped => true;

        public BaseTraceWindowTitlebarView()
        {
            base.CanDrawConcurrently = true;
        }

        /// <summary>
        /// Example: with a width of 800 and a banner whose rendered document is 24 high, the banner
        /// frame is (0,0,800,24), the panel is (0,24,800,60) and this view becomes 84 high; with no
        /// banner the panel sits at 0 and the view is 60 high. ControlPanel must already be set, as
        /// LoadView does.
        /// </summary>
        public override void Layout()
        {
            nfloat y = 0;
            if (FreeWareBanner != null)
            {
                // The container is given the view's width and a height of 1 before rendering, so
                // the document lays out at that width; its rendered height then becomes the banner
                // height.
                FreeWareBanner.LiteHtmlContainer.Size = new LiteHtmlSize(Bounds.Width, 1.0);
                FreeWareBanner.LiteHtmlContainer.Document.Render((int) Bounds.Width);
                y = FreeWareBanner.LiteHtmlContainer.Document.Height();
                FreeWareBanner.Frame = new CGRect(0.0f, 0.0f, Bounds.Width, y);
                FreeWareBanner.SetViewport(FreeWareBanner.Frame);
            }
            this.ControlPanel.Frame = new CGRect((nfloat) 0.0, y, this.Bounds.Width, (nfloat) 60.0);
            // Only the height changes; the origin and width of this view's frame are kept.
            CGRect frame = ((NSView) this).Frame;
            frame.Height = ControlPanel.Frame.Bottom;
            ((NSView) this).Frame = frame;
        }
    }
}
namespace Ui
{
    /// <summary>
    /// Window delegate that can refuse a close so that handlers can confirm it, and tells listeners
    /// when the window actually closes.
    /// </summary>
    public class TraceWindowDelegate : NSWindowDelegate
    {
        /// <summary>
        /// closedHandlers and finalCloseHandlers both run from WillClose; shouldCloseHandlers runs
        /// from WindowShouldClose.
        /// </summary>
        private Action closedHandlers;
        private Action finalCloseHandlers;
        private Action shouldCloseHandlers;
        private bool skipConfirmation;
        private bool isClosed;


        /// <summary>
        /// Lock-free add with the same CompareExchange retry loop as the controls; each of the
        /// three handler lists has its own add and remove pair.
        /// </summary>
        public void AddClosedHandler(Action d)
        {
            Action action = this.closedHandlers;
            Action action2;
            do {
                action2 = action;
                Action value = (Action)Delegate.Combine(action2, d);
                action = Interlocked.CompareExchange(ref this.closedHandlers, value, action2);
            }
            while (action != action2);
        }


        public void RemoveClosedHandler(Action d)
        {
            Action action = this.closedHandlers;
            Action action2;
            do
            {
                action2 = action;
                Action value = (Action)Delegate.Remove(action2, d);
                action = Interlocked.CompareExchange(ref this.closedHandlers, value, action2);
            }
            while (action != action2);
        }

        public void AddFinalCloseHandler(Action d)
        {
            Action action = this.finalCloseHandlers;
            Action action2;
            do
            {
                action2 = action;
                Action value = (Action)Delegate.Combine(action2, d);
                action = Interlocked.CompareExchange(ref this.finalCloseHandlers, value, action2);
            }
            while (action != action2);
        }


        public void RemoveFinalCloseHandler(Action d)
        {
            Action action = this.finalCloseHandlers;
            Action action2;
            do
            {
                action2 = action;
                Action value = (Action)Delegate.Remove(action2, d);
                action = Interlocked.CompareExchange(ref this.finalCloseHandlers, value, action2);
            }
            while (action != action2);
        }


        public void AddShouldCloseHandler(Action d)
        {
            Action action = this.shouldCloseHandlers;
            Action action2;
            do
            {
                action2 = action;
                Action value = (Action)Delegate.Combine(action2, d);
                action = Interlocked.CompareExchange(ref this.shouldCloseHandlers, value, action2);
            }
            while (action != action2);
        }


        public void RemoveShouldCloseHandler(Action d)
        {
            Action action = this.shouldCloseHandlers;
            Action action2;
            do
            {
                action2 = action;
                Action value = (Action)Delegate.Remove(action2, d);
                action = Interlocked.CompareExchange(ref this.shouldCloseHandlers, value, action2);
            }
            while (action != action2);
        }

        public bool GetSkipConfirmation()
        {
            return this.skipConfirmation;
        }

        /// <summary>
        /// When true, WindowShouldClose lets the window close without calling the should-close
        /// handlers.
        /// </summary>
        public void SetSkipConfirmation(bool d)
        {
            this.skipConfirmation = d;
        }

        public bool IsClosed() {
            return this.isClosed;
        }

        private void SetClosed(bool d) {
            this.isClosed = d;
        }

        /// <summary>
        /// Allows the close at once when confirmation is skipped or there are no subscribers.
        /// Otherwise it calls the handlers and refuses the close, and each repeated request is
        /// refused the same way until SkipConfirmation is set or the handlers are removed.
        /// </summary>
        public override bool WindowShouldClose(NSObject sender) {
            if (GetSkipConfirmation() || this.shouldCloseHandlers == null) {
                return true;
            }
            if (this.shouldCloseHandlers != null) {
                this.shouldCloseHandlers();
                return false;
            }
            return true;
        }

        /// <summary>
        /// isClosed is set before any handler runs, so handlers already see IsClosed() return true;
        /// final-close handlers run before the ordinary closed handlers.
        /// </summary>
        public override void WillClose(NSNotification notification) {
            SetClosed(true);
            this.finalCloseHandlers?.Invoke();
            this.closedHandlers?.Invoke();
        }
    }
}
namespace PingPlotter.Mac
{
    /// <summary>
    /// Main content view of a trace window: holds the grid, graph and banner subviews, turns a
    /// lower-pane height into split view frames, and accepts dropped files.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class BaseTraceWindowContentView : NSView
    {
        private TraceGridView traceGrid;
        private TimeGraphContainer timeGraphHolder;
        private FlippedScrollView timeGraphScrollView;
        private AppKit.NSSplitView userAlertSplitView;
        private ScreenView userAlertView;
        private MainGraphSplitView splitView;
        private MaintenanceBannerView maintenanceStatusBar;
        private RenewBannerView cloudConnectStatusBar;
        private SliderContainerView timeSliderView;
        private Action<string> dragDropped;

        /// <summary>
        /// Splitter size remembered while the time graph scroll view is hidden; during that time
        /// the getter returns it and the setter stores into it instead of moving the divider.
        /// </summary>
        public float HiddenTimeGraphSplitterSize;

        public TraceGridView TraceGrid {
            get => traceGrid;
            set => traceGrid = value;
        }

        public TimeGraphContainer TimeGraphHolder {
            get => timeGraphHolder;
            set => timeGraphHolder = value;
        }

        public FlippedScrollView TimeGraphScrollView
        {
            get => timeGraphScrollView;
            set => timeGraphScrollView = value;
        }

        public NSSplitView UserAlertSplitView {
            get => userAlertSplitView;
            set => userAlertSplitView = value;
        }

        public ScreenView UserAlertView {
            get => userAlertView;
            set => userAlertView = value;
        }

        public MainGraphSplitView SplitView {
            get => splitView;
            set => splitView = value;
        }

        public MaintenanceBannerView MaintenanceStatusBar {
            get => maintenanceStatusBar;
            set => maintenanceStatusBar = value;
        }

        public RenewBannerView CloudConnectStatusBar {
            get => cloudConnectStatusBar;
            set => cloudConnectStatusBar = value;
        }

        public SliderContainerView TimeSliderView {
            get => timeSliderView;
            set => timeSliderView = value;
        }

        /// <summary>
        /// Custom accessors store subscribers in dragDropped using the same lock-free
        /// CompareExchange loop as the handler lists elsewhere in this file; ConcludeDragOperation
        /// invokes them.
        /// </summary>
        public event Action<string> PP2DragDropped
        {
            add {
                Action<string> action = this.dragDropped;
                Action<string> action2;
                do {
                    action2 = action;
                    Action<string> value2 = (Action<string>)Delegate.Combine(action2, ( value));
                    action = Interlocked.CompareExchange(ref this.dragDropped, value2, action2);
                }
                while (action != action2);
            }
            remove {
                Action<string> action = this.dragDropped;
                Action<string> action2;
                do {
                    action2 = action;
                    Action<string> value2 = (Action<string>)Delegate.Remove(action2, ( value));
                    action = Interlocked.CompareExchange(ref this.dragDropped, value2, action2);
                }
                while (action != action2);
            }
        }

        /// <summary>
        /// Height of the second, lower pane of SplitView.
        /// </summary>
        public float TimeGraphSplitterSize
        {
            get
            {
                if (TimeGraphScrollView.Hidden) return HiddenTimeGraphSplitterSize;
                // A null SplitView counts as one subview, so the getter returns 0 instead of
                // throwing; with one subview it also returns 0.
                if ((SplitView?.Subviews.Length ?? 1) < 2) return 0.0f;

                return (float)SplitView?.Subviews[1].Frame.Height;
            }
            set
            {
                if (TimeGraphScrollView.Hidden)
                {
                    HiddenTimeGraphSplitterSize = value;
                    return;
                }

                // Only one or two subviews are handled, and with none or more than two the setter
                // does nothing. With one subview, that subview is sized to fill the split view.
                switch (this.SplitView.Subviews.Length)
                {
                    case 1:
                        this.SplitView.Subviews[0].SetFrameSize(this.SplitView.Frame.Size);
                        break;

                    case 2:
                        // A value within 10 of either edge is replaced by the height divided by
                        // the subview count, here 2. Example: with a height of 500 and a value of
                        // 5, the value becomes 250; with a divider 1 thick, the divider goes to
                        // round(500-250-1)=249, the top pane is 249 high, and the bottom pane
                        // starts at 250 and is 250 high.
                        if (value > (Frame.Height - 10) || value < 10)
                        {
                            value = (float)Frame.Height / Math.Max(1, SplitView.Subviews.Length);
                        }
                        
                        // The divider is positioned first, and then both panes' frames are set
                        // directly to the same split.
                        SplitView.SetPositionOfDivider(
                            (nfloat)Math.Round(Frame.Height - value - SplitView.DividerThickness), 0);
                        SplitView.Subviews[0].SetFrameSize(new CGSize(SplitView.Frame.Width,
                            Frame.Height - value - SplitView.DividerThickness));
                        SplitView.Subviews[1].SetFrameOrigin(new CGPoint(0.0f, Frame.Height - value));
                        SplitView.Subviews[1].SetFrameSize(new CGSize(SplitView.Frame.Width, value));
                        break;
                }
            }
        }

        /// <summary>
        /// Registers for URL drags so the drag callbacks below receive dropped files.
        /// </summary>
        public BaseTraceWindowContentView()
        {
            RegisterForDraggedTypes(new string[] { (string)NSPasteboard.NSUrlType });
            CanDrawConcurrently = true;
        }

        /// <summary>
        /// Reads the filenames property list from the drag pasteboard and returns its first path,
        /// or null when that list is missing or empty; when several files are dragged, only the
        /// first is passed on.
        /// </summary>
        private string FileFromDragInfo(NSDraggingInfo sender)
        {
            NSPasteboard pasteboard = sender.DraggingPasteboard;

            NSArray files = pasteboard.GetPropertyListForType((string)NSPasteboard.NSFilenamesType) as NSArray;
            if (files == null || files.Count == 0) return null;

            NSString filePath = files.GetItem<NSString>(0);

            return filePath;
        }

        /// <summary>
        /// Offers a Link operation only when the first file's extension equals the value from
        /// StringTable.cf(); otherwise the drag is refused with None.
        /// </summary>
        private NSDragOperation DragOperationFromInfo(NSDraggingInfo sender)
        {
            string path = FileFromDragInfo(sender);
            String ext = Path.GetExtension(path);
            if (ext == StringTable.cf())
            {
                return NSDragOperation.Link;
            }

            return NSDragOperation.None;
        }


        /// <summary>
        /// Both entering and updating recompute the operation, so the answer is re-evaluated each
        /// time the drag moves.
        /// </summary>
        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            return DragOperationFromInfo(sender);
        }

        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            return DragOperationFromInfo(sender);
        }

        /// <summary>
        /// Preparation and performance both accept without any check; the file is handed over in
        /// ConcludeDragOperation.
        /// </summary>
        public override bool PrepareForDragOperation(NSDraggingInfo sender)
        {
            return true;
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            return true;
        }

        /// <summary>
        /// Reads the path from the pasteboard again and raises PP2DragDropped with it; the path is
        /// null when the pasteboard held no filenames.
        /// </summary>
        public override void ConcludeDragOperation(NSDraggingInfo sender)
        {
            string path = FileFromDragInfo(sender);
            dragDropped?.Invoke(path);
        }

    }
}
