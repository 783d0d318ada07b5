// Stand-in for the macOS AppKit framework: windows, controllers, panels, alerts and popovers. Nothing is shown; a modal run returns the default (first) button.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public delegate bool NSObjectPredicate(NSObject sender);

    public class NSWindow : NSResponder
    {
        static nint lastWindowNumber;
        NSView contentView;
        NSViewController contentViewController;

        public NSWindow()
        {
            ContentView = new NSView();
        }

        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
            Frame = contentRect;
            StyleMask = aStyle;
            ContentView = new NSView(new CGRect(CGPoint.Empty, contentRect.Size));
        }

        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation, NSScreen screen)
            : this(contentRect, aStyle, bufferingType, deferCreation)
        {
        }

        public NSWindow(IntPtr handle) : base(handle)
        {
            ContentView = new NSView();
        }

        public event EventHandler WillClose;

        public event EventHandler DidResignKey;

        public NSObjectPredicate WindowShouldClose { get; set; }

        public NSWindowDelegate Delegate { get; set; }

        public string Title { get; set; } = string.Empty;

        public CGRect Frame { get; private set; }

        public NSWindowStyle StyleMask { get; set; }

        public NSColor BackgroundColor { get; set; }

        public bool AutorecalculatesKeyViewLoop { get; set; }

        public bool PreventsApplicationTerminationWhenModal { get; set; } = true;

        public bool IsVisible { get; set; }

        public nfloat AlphaValue { get; set; } = 1;

        public nint WindowNumber { get; } = ++lastWindowNumber;

        public NSView ContentView
        {
            get => contentView;
            set
            {
                if (contentView != null)
                    contentView.window = null;
                contentView = value;
                if (value != null)
                    value.window = this;
            }
        }

        public NSViewController ContentViewController
        {
            get => contentViewController;
            set
            {
                contentViewController = value;
                ContentView = value?.View;
            }
        }

        public NSWindowOcclusionState OcclusionState => IsVisible ? NSWindowOcclusionState.Visible : 0;

        public NSScreen Screen => IsVisible ? NSScreen.MainScreen : null;

        public bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;

        public NSResponder FirstResponder { get; private set; }

        public bool MakeFirstResponder(NSResponder aResponder)
        {
            if (FirstResponder != null && !FirstResponder.ResignFirstResponder())
                return false;
            FirstResponder = aResponder;
            return aResponder?.BecomeFirstResponder() ?? true;
        }

        public CGRect ConvertRectToScreen(CGRect aRect) => new CGRect(aRect.X + Frame.X, aRect.Y + Frame.Y, aRect.Width, aRect.Height);

        public void DisableCursorRects()
        {
        }

        public void EnableCursorRects()
        {
        }

        public CGSize MinSize { get; set; }

        public bool TitlebarAppearsTransparent { get; set; }

        public bool ReleasedWhenClosed { get; set; }

        public NSWindowCollectionBehavior CollectionBehavior { get; set; }

        public bool IsMainWindow => NSApplication.SharedApplication.MainWindow == this;

        public void AddTitlebarAccessoryViewController(NSTitlebarAccessoryViewController childViewController)
        {
            childViewController.View.window = this;
        }

        public void LayoutIfNeeded()
        {
        }

        public void UpdateConstraintsIfNeeded()
        {
        }

        public void PerformMiniaturize(NSObject sender)
        {
        }

        public void ToggleFullScreen(NSObject sender)
        {
        }

        public virtual bool CanBecomeKeyWindow => true;

        public virtual bool CanBecomeMainWindow => true;

        public void SetFrame(CGRect frameRect, bool display) => Frame = frameRect;

        public void SetContentSize(CGSize size)
        {
            Frame = new CGRect(Frame.Location, size);
            ContentView?.SetFrameSize(size);
        }

        public void SetFrameTopLeftPoint(CGPoint point) => Frame = new CGRect(point.X, point.Y - Frame.Height, Frame.Width, Frame.Height);

        public void Center()
        {
        }

        // As on macOS, the window becomes key and main only where it can (a panel never becomes main).
        public void MakeKeyAndOrderFront(NSObject sender)
        {
            OrderFront(sender);
            var previous = NSApplication.SharedApplication.KeyWindow;
            if (CanBecomeKeyWindow)
                NSApplication.SharedApplication.KeyWindow = this;
            if (previous != null && previous != NSApplication.SharedApplication.KeyWindow)
                previous.DidResignKey?.Invoke(previous, EventArgs.Empty);
            if (CanBecomeMainWindow)
                NSApplication.SharedApplication.MainWindow = this;
        }

        public void OrderFront(NSObject sender)
        {
            IsVisible = true;
            NSApplication.SharedApplication.AddWindow(this);
        }

        public void OrderOut(NSObject sender) => IsVisible = false;

        public void OrderWindow(NSWindowOrderingMode place, nint relativeTo)
        {
        }

        public virtual void BecomeKeyWindow()
        {
        }

        public void EndSheet(NSWindow sheetWindow) => EndSheet(sheetWindow, NSModalResponse.OK);

        public void EndSheet(NSWindow sheetWindow, NSModalResponse returnCode)
        {
            sheetWindow.OrderOut(this);
            var ended = sheetWindow.sheetEnded;
            sheetWindow.sheetEnded = null;
            ended?.Invoke((nint)(long)returnCode);
        }

        internal Action<nint> sheetEnded;

        public virtual void PerformClose(NSObject sender)
        {
            var shouldClose = WindowShouldClose?.Invoke(sender) ?? Delegate?.WindowShouldClose(sender) ?? true;
            if (shouldClose)
                Close();
        }

        public virtual void Close()
        {
            Delegate?.WillClose(new NSNotification(new NSString("NSWindowWillCloseNotification"), this));
            WillClose?.Invoke(this, EventArgs.Empty);
            IsVisible = false;
            NSApplication.SharedApplication.RemoveWindow(this);
        }
    }

    public class NSPanel : NSWindow
    {
        public bool FloatingPanel { get; set; }

        public override bool CanBecomeMainWindow => false;
    }

    public class NSSavePanel : NSPanel
    {
        public NSUrl DirectoryUrl { get; set; } = NSUrl.FromFilename(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));

        public string Directory
        {
            get => DirectoryUrl?.Path;
            set => DirectoryUrl = NSUrl.FromFilename(value);
        }

        public string NameFieldStringValue { get; set; } = string.Empty;

        public string[] AllowedFileTypes { get; set; }

        public bool AllowsOtherFileTypes { get; set; }

        public bool CanCreateDirectories { get; set; }

        public string Prompt { get; set; }

        public NSUrl Url => NSUrl.FromFilename(Path.Combine(DirectoryUrl.Path, NameFieldStringValue));

        public virtual nint RunModal() => (nint)(long)NSModalResponse.OK;
    }

    public class NSOpenPanel : NSSavePanel
    {
        public static NSOpenPanel OpenPanel => new NSOpenPanel();

        public bool CanChooseFiles { get; set; } = true;

        public bool CanChooseDirectories { get; set; }

        public bool AllowsMultipleSelection { get; set; }

        public NSUrl[] Urls => CanChooseDirectories ? new[] { DirectoryUrl } : new NSUrl[0];

        public override nint RunModal() => (nint)(long)(CanChooseDirectories ? NSModalResponse.OK : NSModalResponse.Cancel);

        public nint RunModal(string[] types) => RunModal();
    }

    public class NSWindowController : NSResponder
    {
        public NSWindowController()
        {
        }

        public NSWindowController(NSWindow window)
        {
            Window = window;
        }

        public NSWindowController(IntPtr handle) : base(handle)
        {
        }

        public NSWindow Window { get; set; }

        public NSViewController ContentViewController
        {
            get => Window?.ContentViewController;
            set => Window.ContentViewController = value;
        }

        public bool ShouldCloseDocument { get; set; }

        public virtual void Close() => Window?.Close();

        public virtual void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);
    }

    public class NSViewController : NSResponder
    {
        NSView view;

        public NSViewController()
        {
        }

        public NSViewController(IntPtr handle) : base(handle)
        {
        }

        public NSView View
        {
            get
            {
                if (view == null)
                    LoadView();
                return view;
            }
            set => view = value;
        }

        public virtual void LoadView()
        {
            view ??= new NSView();
        }

        public virtual void ViewWillAppear()
        {
        }

        public virtual void ViewDidLayout()
        {
        }
    }

    public class NSTitlebarAccessoryViewController : NSViewController
    {
    }

    public class NSWindowDelegate : NSObject
    {
        public virtual bool WindowShouldClose(NSObject sender) => true;

        public virtual void WillClose(NSNotification notification)
        {
        }
    }

    public class NSAlert : NSObject
    {
        // NSAlertDefaultReturn: what a modal run of an alert made by WithMessage answers for its default button (others answer NSAlertButtonReturn).
        const long DefaultReturn = 1;

        readonly List<NSButton> buttons = new List<NSButton>();

        bool answersDefaultReturn;

        public static NSAlert WithMessage(string message, string defaultButton, string alternateButton, string otherButton, string full)
        {
            var alert = new NSAlert { MessageText = message, InformativeText = full, answersDefaultReturn = true };
            foreach (var title in new[] { defaultButton ?? "OK", alternateButton, otherButton })
                if (title != null)
                    alert.AddButton(title);
            return alert;
        }

        public string MessageText { get; set; }

        public string InformativeText { get; set; }

        public NSAlertStyle AlertStyle { get; set; }

        public NSView AccessoryView { get; set; }

        public NSButton[] Buttons => buttons.ToArray();

        public bool ShowsSuppressionButton { get; set; }

        public NSButton SuppressionButton { get; } = new NSButton();

        public void Layout()
        {
        }

        public System.Threading.Tasks.Task<nint> BeginSheetAsync(NSWindow window) => System.Threading.Tasks.Task.FromResult(RunModal());

        public NSWindow Window { get; } = new NSWindow();

        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            buttons.Add(button);
            return button;
        }

        public nint RunModal()
        {
            if (buttons.Count > 0)
                buttons[0].PerformClick(this);
            return (nint)(answersDefaultReturn ? DefaultReturn : (long)NSAlertButtonReturn.First);
        }

        public nint RunSheetModal(NSWindow window) => RunModal();

        public void BeginSheet(NSWindow window) => RunModal();

        public void BeginSheet(NSWindow window, Action onEnded)
        {
            RunModal();
            onEnded?.Invoke();
        }

        // A sheet showing a view of its own (a progress bar) stays until the program ends it; others are answered at once.
        public void BeginSheetForResponse(NSWindow window, Action<nint> onEnded)
        {
            if (AccessoryView != null)
                Window.sheetEnded = onEnded;
            else
                onEnded?.Invoke(RunModal());
        }
    }

    public class NSPopover : NSResponder
    {
        public NSPopoverBehavior Behavior { get; set; }

        public NSViewController ContentViewController { get; set; }

        public CGSize ContentSize { get; set; }

        public bool Shown { get; private set; }

        public void Show(CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge) => Shown = true;

        public void Close() => Shown = false;
    }

    public class NSScreen : NSObject
    {
        public static NSScreen MainScreen { get; } = new NSScreen();

        public static NSScreen[] Screens => new[] { MainScreen };

        public CGRect Frame => new CGRect(0, 0, 1920, 1080);

        public CGRect VisibleFrame => new CGRect(0, 0, 1920, 1055);
    }

    public class NSTextFieldDelegate : NSObject
    {
        public virtual bool DoCommandBySelector(NSControl control, NSTextView textView, ObjCRuntime.Selector commandSelector) => false;
    }

    public class NSSplitViewDelegate : NSObject
    {
        public virtual bool ShouldAdjustSize(NSSplitView splitView, NSView view) => true;

        public virtual nfloat ConstrainSplitPosition(NSSplitView splitView, nfloat proposedPosition, nint dividerIndex) => proposedPosition;

        public virtual nfloat SetMaxCoordinateOfSubview(NSSplitView splitView, nfloat proposedMaximumPosition, nint dividerIndex) => proposedMaximumPosition;

        public virtual void SplitViewWillResizeSubviews(NSNotification notification)
        {
        }
    }
}
