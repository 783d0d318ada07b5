/*
 * Hosts a content view in a ButtonPanel inside its own window. With no parent window it is shown
 * as a titled modal session; with a parent it is shown as a sheet on that parent. Close ends
 * whichever mode was begun, detaches the close handler and raises Closed once, and closing the
 * window directly routes through the same path.
 */
using System;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;

namespace AppUi {
  public class ModalWindow {
    private CancellationTokenSource cancellationSource;
    private NSWindow Window { get; set; }
    private NSView contentView;

    private bool isModal;
    private bool hasTitleBar;
    private NSWindow ParentWindow { get; set; }
    private ButtonPanel panel;
    public event EventHandler Closed;

    private nint session;
    private bool isClosed;

    public CancellationTokenSource GetCancellationSource() => this.cancellationSource;

    public NSView GetContentView() => this.contentView;

    public bool IsModal() => this.isModal;

    public bool HasTitleBar() => this.hasTitleBar;

    public ModalWindow(NSView a, string text = "") : this(null, a, text) {}

    public ModalWindow(NSWindow w, NSView a, string text = "")
    {
      // Having a title bar means there is no parent, and this flag later decides whether Close
      // ends a modal session or a sheet.
      this.hasTitleBar = w == null;
      ParentWindow = w;
      this.contentView = a;
      this.panel = new ButtonPanel(a, text);
      this.panel.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
      var contentRect = new CGRect(0, 0, this.panel.Frame.Width, this.panel.Frame.Height);
      this.Window = new Controls.KeyViewLoopWindow(contentRect, this.hasTitleBar ? NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable : NSWindowStyle.DocModal);

      if (this.hasTitleBar) {
        this.Window.Title = AppShell.AppDelegate.BundleVersion() + " - " + text;
      }

      this.Window.ContentView = this.panel;
      // A window closed by the user or the system still runs Close, so the modal session or sheet
      // is ended.
      this.Window.WillClose += this.OnApplicationWillTerminate;
      this.Window.Center();
    }

    public void ShowModal() {
      this.isModal = true;
      this.session = NSApplication.SharedApplication.BeginModalSession(this.Window);
    }

    public void ShowSheet() {
      this.isModal = true;
      NSApplication.SharedApplication.BeginSheet(this.Window, this.ParentWindow);
    }

    public void SetMenuItems(System.Collections.Generic.List<MenuActionEntry> a) {
      this.panel.SetItems (a);
    }

    private void OnApplicationWillTerminate(object sender, EventArgs e) {
      if (!this.isClosed) {
        this.Close ();
      }
    }

    public void Close()
    {
      // Guarded so that the WillClose handler and an explicit call cannot end the session or raise
      // Closed twice.
      if (this.isClosed) {
        return;
      }

      this.isClosed = true;
      if (this.isModal) {
        this.isModal = false;
        if (this.hasTitleBar) {
          NSApplication.SharedApplication.EndModalSession(this.session);
          this.Window.OrderOut(this.Window);
        }
        else {
          NSApplication.SharedApplication.EndSheet(Window);
          this.Window.OrderOut(this.Window);
        }
      }
      // Unhooking before dropping the reference keeps a later WillClose from calling back into
      // this closed instance.
      if (this.Window != null) {
        this.Window.WillClose -= this.OnApplicationWillTerminate;
        this.Window = null;
      }

      this.Closed?.Invoke(this, new EventArgs());
    }
  }
}
