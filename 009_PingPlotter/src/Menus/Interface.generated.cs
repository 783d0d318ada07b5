/*
 * Defines three AppKit UI pieces. DeletableMenuView draws a menu item with a left title, a
 * right-aligned detail and a delete button, and raises Activated when that button is clicked.
 * ModalHost and ScrollableWindowController each keep their controller in their own field through
 * the CurrentInstance override. ScrollableWindowController builds a resizable window with a scroll
 * view that hosts an HTML view, and wires a content loader whose callback hands back that view's
 * engine.
 */
using System;

namespace Menus {
public partial class DeletableMenuView : PingPlotter.Mac.CustomMenuView
{
	/// <summary>
	/// Raised with this view as the argument when the delete button is clicked.
	/// </summary>
	public event System.Action<DeletableMenuView> Activated;

	public override float MinWidth {
		// Adds a 23-point left inset, the measured title and detail widths and 60 points of
		// padding; a 100-point title and a 40-point detail give 223.
		get { return (float)((System.nfloat)23f+_titleSize.Width+_detailSize.Width+(System.nfloat)60f); }
	}
	public DeletableMenuView(AppKit.NSMenu menu, AppKit.NSMenuItem menuItem, string title, string detail):base(menu, menuItem) {
		_titleText=new AppUi.AttributedTextBuilder(title).Font(Font).WithLineBreakMode(AppKit.NSLineBreakMode.Clipping).Build();
		// Sizes are measured once here; MinWidth and DrawRect reuse them, so later font changes
		// are not reflected.
		_titleSize=AppUi.AttributedStringHelper.GetSize((Foundation.NSAttributedString)_titleText);
		_detailText=new AppUi.AttributedTextBuilder(detail).Font(Font).WithLineBreakMode(AppKit.NSLineBreakMode.Clipping).Build();
		_detailSize=AppUi.AttributedStringHelper.GetSize((Foundation.NSAttributedString)_detailText);
		// Starts hidden at x=0; SetWidth moves it to the right edge and DrawRect shows it only
		// while the item is highlighted.
		_deleteButton=new global::PingPlotter.Mac.DeleteHoverButton {
			Hidden = true,
			Frame = new CoreGraphics.CGRect(0f, 0f, _deleteButtonWidth, 20f)
		};
		((AppKit.NSControl)_deleteButton).Activated+=this.OnDeleteButtonActivated;
		AddSubview((AppKit.NSView)_deleteButton);
	}
	private void OnDeleteButtonActivated(object sender, System.EventArgs e) {
		Activated?.Invoke(this);
	}
	public override void SetWidth(float width) {
		// Right-aligns the button, so a width of 223 puts it at 223 minus the button width.
		base.SetWidth(width);
		((AppKit.NSView)_deleteButton).Frame=new CoreGraphics.CGRect(width-_deleteButtonWidth, 0f, _deleteButtonWidth, 20f);
	}
	public override void DrawRect(CoreGraphics.CGRect dirtyRect) {
		base.DrawRect(dirtyRect);
		// Colors are set on the stored strings each draw, so both branches must set them or a
		// stale highlight color would remain.
		if (_menuItem.Highlighted) {
			AppUi.AttributedStringHelper.SetForegroundColor(_titleText, TextColorHighlighted);
			AppUi.AttributedStringHelper.SetForegroundColor(_detailText, TextColorHighlighted);
			((AppKit.NSView)_deleteButton).Hidden=false;
		}
		else {
			AppUi.AttributedStringHelper.SetForegroundColor(_titleText, TextColor);
			AppUi.AttributedStringHelper.SetForegroundColor(_detailText, TextColor);
			((AppKit.NSView)_deleteButton).Hidden=true;
		}
		// The title starts at the same 23-point inset that MinWidth reserves; clipping cuts off
		// overflow.
		AppKit.NSStringDrawing_NSAttributedString.DrawInRect((Foundation.NSAttributedString)_titleText, new CoreGraphics.CGRect((System.nfloat)23f, (System.nfloat)0, Bounds.Width, (System.nfloat)20f));
		// The detail ends where the delete button region begins, measured from the frame width.
		AppKit.NSStringDrawing_NSAttributedString.DrawInRect((Foundation.NSAttributedString)_detailText, new CoreGraphics.CGRect(Frame.Width-_detailSize.Width-(System.nfloat)_deleteButtonWidth, (System.nfloat)0, _detailSize.Width, (System.nfloat)20f));
	}
}
public class ModalHost : LicenseDialogBase
{
	private PingPlotter.Mac.BetterModalController _controller;

	protected override PingPlotter.Mac.BetterModalController CurrentInstance {
		get { return _controller; }
		set { _controller=value; }
	}
	public ModalHost():base(global::App.Platform.StringTable.CachedString981(), true, global::App.Platform.StringTable.BV()) {
	}
}
public class ScrollableWindowController : PingPlotter.Mac.BetterModalController
{
	private PingPlotter.Mac.BetterModalController _controller;
	private global::Ui.HtmlScrollView _htmlView;
	private global::a.ContentLoader _contentLoader;

	protected override PingPlotter.Mac.BetterModalController CurrentInstance {
		get { return _controller; }
		set { _controller=value; }
	}
	public static ScrollableWindowController Create() {
		CoreGraphics.CGRect frame=new CoreGraphics.CGRect(0f, 0f, 580f, 650f);
		AppKit.NSWindow window=new AppKit.NSWindow(frame, AppKit.NSWindowStyle.Titled|AppKit.NSWindowStyle.Closable|AppKit.NSWindowStyle.Resizable, AppKit.NSBackingStore.Buffered, false);
		ScrollableWindowController controller=new ScrollableWindowController(window);
		return controller;
	}
	/// <summary>
	/// Private, so instances come only from Create.
	/// </summary>
	private ScrollableWindowController(AppKit.NSWindow window):base(window) {
		// The scroll view is sized to the window at creation only.
		AppKit.NSScrollView scrollView=new AppKit.NSScrollView(new CoreGraphics.CGRect(new CoreGraphics.CGPoint(0f, 0f), window.Frame.Size)) {
			BackgroundColor = global::AppShell.ColorExtensions.ToNSColor(global::a.ContentLoader.BackgroundColor)
		};
		_htmlView=new global::Ui.HtmlScrollView(scrollView, ScreenResourceLoader.Instance, global::a.ContentLoader.DefaultStyleSheet());
		_contentLoader=new global::a.ContentLoader();
		// A failure here is shown in a dialog and construction still finishes, so the window gets
		// its content view.
		try {
			_contentLoader.SetContentCallback(new global::a.ContentLoader.ContentCallback(this.ResolveContent));
		} catch (System.Exception ex) {
			global::Ui.ExceptionReporter.Current.ShowExceptionDialog(ex);
		}
		window.ContentView=(AppKit.NSView)scrollView;
	}
	public override void Dispose() {
		// The HTML view is disposed before the base controller.
		_htmlView.Dispose();
		base.Dispose();
	}
	private global::Annotations.DomPageHost ResolveContent(string path) {
		// The path is ignored; every request gets the same engine.
		return _htmlView.GetHtmlEngine();
	}
}
}
