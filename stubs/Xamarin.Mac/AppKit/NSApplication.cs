// Stand-in for the macOS AppKit framework: the application with its delegate and main loop, the workspace, pasteboard, events and cursors.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSApplication : NSResponder
    {
        readonly List<NSWindow> windows = new List<NSWindow>();
        bool running;

        static NSApplication shared;

        public static NSApplication SharedApplication => shared ??= new NSApplication();

        public static void Init()
        {
            MainLoop.Adopt();
            shared ??= new NSApplication();
        }

        public NSApplicationDelegate Delegate { get; set; }

        public NSApplicationActivationPolicy ActivationPolicy { get; set; }

        public NSMenu MainMenu { get; set; }

        public NSWindow KeyWindow { get; internal set; }

        public NSWindow MainWindow { get; internal set; }

        public NSEvent CurrentEvent => null;

        public NSWindow[] DangerousWindows => windows.ToArray();

        // The windows in the order they were last brought to the front, the frontmost last.
        internal void AddWindow(NSWindow window)
        {
            windows.Remove(window);
            windows.Add(window);
        }

        // As on macOS, when the key or main window goes the frontmost window left that can takes its place.
        internal void RemoveWindow(NSWindow window)
        {
            windows.Remove(window);
            if (KeyWindow == window)
                KeyWindow = windows.LastOrDefault(w => w.IsVisible && w.CanBecomeKeyWindow);
            if (MainWindow == window)
                MainWindow = windows.LastOrDefault(w => w.IsVisible && w.CanBecomeMainWindow);
            if (windows.Count == 0 && running && Delegate != null && Delegate.ApplicationShouldTerminateAfterLastWindowClosed(this))
                Terminate(this);
        }

        public void Run()
        {
            var launching = !running;
            running = true;
            MainLoop.Run(() =>
            {
                if (launching)
                    Delegate?.DidFinishLaunching(new NSNotification(new NSString("NSApplicationDidFinishLaunchingNotification"), this));
            });
        }

        public void Terminate(NSObject sender)
        {
            var reply = Delegate?.ApplicationShouldTerminate(this) ?? NSApplicationTerminateReply.Now;
            if (reply != NSApplicationTerminateReply.Now)
                return;
            Delegate?.WillTerminate(new NSNotification(new NSString("NSApplicationWillTerminateNotification"), this));
            running = false;
            MainLoop.Stop();
        }

        public void ActivateIgnoringOtherApps(bool flag)
        {
        }

        public void Hide(NSObject sender)
        {
        }

        public void HideOtherApplications(NSObject sender)
        {
        }

        public void RemoveWindowsItem(NSWindow win)
        {
        }

        public IntPtr BeginModalSession(NSWindow theWindow)
        {
            theWindow.MakeKeyAndOrderFront(this);
            return new IntPtr(theWindow.WindowNumber);
        }

        public void EndModalSession(IntPtr session)
        {
        }

        public void BeginSheet(NSWindow sheet, NSWindow docWindow) => sheet.OrderFront(this);

        public void EndSheet(NSWindow sheet) => sheet.OrderOut(this);
    }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification)
        {
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }

        public virtual void WillBecomeActive(NSNotification notification)
        {
        }

        public virtual void WillResignActive(NSNotification notification)
        {
        }

        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;

        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;

        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows) => true;

        public virtual bool OpenFile(NSApplication sender, string filename) => false;
    }

    public class NSWorkspace : NSObject
    {
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();

        public NSRunningApplication[] RunningApplications => new[] { NSRunningApplication.CurrentApplication };

        public bool OpenUrl(NSUrl url) => false;

        public bool SelectFile(string fullPath, string rootFullPath) => false;
    }

    public class NSRunningApplication : NSObject
    {
        public static NSRunningApplication CurrentApplication { get; } = new NSRunningApplication { ProcessIdentifier = Environment.ProcessId };

        public static NSRunningApplication GetRunningApplication(int pid)
        {
            try
            {
                Process.GetProcessById(pid).Dispose();
                return new NSRunningApplication { ProcessIdentifier = pid };
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public int ProcessIdentifier { get; private set; }

        public NSUrl ExecutableUrl => ProcessIdentifier == Environment.ProcessId ? NSUrl.FromFilename(Environment.ProcessPath) : null;

        public string LocalizedName => Process.GetProcessById(ProcessIdentifier).ProcessName;

        public string BundleIdentifier => ProcessIdentifier == Environment.ProcessId ? NSBundle.MainBundle.BundleIdentifier : null;

        public bool Activate(NSApplicationActivationOptions options) => true;

        public bool ForceTerminate()
        {
            try
            {
                using (var process = Process.GetProcessById(ProcessIdentifier))
                    process.Kill();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class NSHelpManager : NSObject
    {
        static readonly NSHelpManager shared = new NSHelpManager();

        public static NSHelpManager SharedHelpManager() => shared;

        public void SetContext(NSAttributedString attrString, NSObject theObject)
        {
        }

        public bool ShowContext(NSObject theObject, CGPoint point) => false;
    }

    public class NSAppearance : NSObject
    {
        public static NSAppearance CurrentAppearance { get; set; } = new NSAppearance();

        public string Name { get; } = "NSAppearanceNameAqua";
    }

    public class NSStatusBar : NSObject
    {
        public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar();

        public NSStatusItem CreateStatusItem(NSStatusItemLength length) => new NSStatusItem();

        public void RemoveStatusItem(NSStatusItem item)
        {
        }
    }

    public class NSStatusItem : NSObject
    {
        public NSImage Image { get; set; }

        public NSMenu Menu { get; set; }

        public bool HighlightMode { get; set; }
    }

    public interface INSPasteboardWriting
    {
    }

    public class NSPasteboard : NSObject
    {
        readonly Dictionary<string, NSObject> contents = new Dictionary<string, NSObject>();

        public static NSPasteboard GeneralPasteboard { get; } = new NSPasteboard();

        public static readonly NSString NSFilenamesType = new NSString("NSFilenamesPboardType");

        public static readonly NSString NSUrlType = new NSString("NSURLPboardType");

        public nint ClearContents()
        {
            contents.Clear();
            return 0;
        }

        public nint DeclareTypes(string[] newTypes, NSObject newOwner) => ClearContents();

        public bool SetStringForType(string str, string type)
        {
            contents[type] = new NSString(str);
            return true;
        }

        public bool WriteObjects(INSPasteboardWriting[] objects) => true;

        public NSObject GetPropertyListForType(string dataType) => contents.TryGetValue(dataType, out var value) ? value : null;
    }

    public class NSDraggingInfo : NSObject
    {
        public NSPasteboard DraggingPasteboard { get; } = new NSPasteboard();
    }

    public class NSEvent : NSObject
    {
        public static double DoubleClickInterval => 0.5;

        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, Func<NSEvent, NSEvent> handler) => new NSObject();

        public CGPoint LocationInWindow { get; set; }

        public NSEventModifierMask ModifierFlags { get; set; }

        public nint ButtonNumber { get; set; }

        public nint ClickCount { get; set; }

        public ushort KeyCode { get; set; }

        public nfloat DeltaX { get; set; }

        public nfloat DeltaY { get; set; }

        public nfloat ScrollingDeltaX { get; set; }

        public nfloat ScrollingDeltaY { get; set; }

        public bool HasPreciseScrollingDeltas { get; set; }

        public nfloat Magnification { get; set; }
    }

    public class NSCursor : NSObject
    {
        public NSCursor(NSImage image, CGPoint hotSpot)
        {
        }

        NSCursor()
        {
        }

        public static NSCursor ArrowCursor { get; } = new NSCursor();

        public static NSCursor PointingHandCursor { get; } = new NSCursor();

        public static NSCursor ClosedHandCursor { get; } = new NSCursor();

        public static NSCursor ContextualMenuCursor { get; } = new NSCursor();

        public static NSCursor ResizeLeftRightCursor { get; } = new NSCursor();

        public void Set()
        {
        }

        public void Push()
        {
        }

        public void Pop()
        {
        }
    }
}
