/*
 * Builds a trace grid view from the grid type, display settings, column lists and host registry it
 * is given. Inside a view that resizes with its container, it places a clickable notice bar, a
 * search bar and a scrolling trace table.
 */
using System.Reflection;
using AppKit;
using a;
using AlertLog.Views;
using AppUi;
using PingPlotter.Mac;
using Seldevel.Model;
using Seldevel.Settings;

namespace Controls
{
	public class TraceGridViewController : NSViewController
	{
		[Obfuscation (Exclude = true)]
		new public TraceGridView View {
			get { return (TraceGridView)base.View; }
			set { base.View = value; }
		}

		ErrorReporting.ColumnDefList columnRegistry, extraColumnRegistry;
		Events.HostRegistry context;
		bool hasLayout;
		GridType type;
		readonly DisplaySettings displaySettings;

		public TraceGridViewController (GridType type, DisplaySettings displaySettings, ErrorReporting.ColumnDefList columnRegistry, ErrorReporting.ColumnDefList extraColumnRegistry, Events.HostRegistry context)
		{
			this.displaySettings = displaySettings;
			this.type = type;
			this.columnRegistry = columnRegistry;
			this.extraColumnRegistry = extraColumnRegistry;
			this.context = context;
		}

		public override void LoadView ()
		{
			View = new TraceGridView ();
			
			View.WantsLayer = true;

			View.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
			View.AutoresizesSubviews = true;

			// Clicking the notice bar hides it through the view's HideNoticeBar.
			View.NoticeBarView = new ClickableTextView ();
			View.NoticeBarView.Clicked += HideNoticeBar;
			View.AddSubview (View.NoticeBarView);

			// The search bar starts with an empty frame.
			View.TargetSearchView = new SearchBarView (new CoreGraphics.CGRect (0, 0, 0, 0));
			View.AddSubview (View.TargetSearchView);

			View.TableView = new TraceGridTableView (type, displaySettings, columnRegistry, extraColumnRegistry, context);
			View.TableView.BackgroundColor = NSColor.WindowBackground;
			
			View.ScrollView = new NSScrollView ();
			View.ScrollView.AutohidesScrollers = true;
			View.ScrollView.HasVerticalScroller = true;
			// The table becomes the scroll view's document so it scrolls vertically, with the
			// scroller hidden while it is not needed.
			View.ScrollView.DocumentView = View.TableView;
			View.ScrollView.BackgroundColor = NSColor.WindowBackground;
			
			View.AddSubview (View.ScrollView);
		}

		public override void ViewDidLayout ()
		{
			if (!hasLayout) {
				hasLayout = true;
			}
			base.ViewDidLayout ();
		}
		
		void HideNoticeBar ()
		{
			View.HideNoticeBar ();
		}
	}
}
