/*
 * Container for an OptionTable. Its content size is Width by the table's content height, and
 * Layout places the table 5 points down at that size. The view is flipped, so y grows downward.
 * TableView must be set before GetContentSize or Layout is called.
 */
using AppKit;
using CoreGraphics;

namespace PingPlotter.Mac
{
	[System.Reflection.ObfuscationAttribute(
		ApplyToMembers = true)]
	public class SelectOptionPopoverView : NSView
	{
		private AlertLog.Views.OptionTable tableView;

		public AlertLog.Views.OptionTable TableView { get => tableView; set => tableView = value; }

		public int Width;

		public SelectOptionPopoverView(int width = 125)
		{
			Width = width;
		}

		public CoreGraphics.CGSize GetContentSize()
		{
			return new CoreGraphics.CGSize(Width, TableView.GetContentHeight());
		}

		public override bool IsFlipped => true;

		public override void MouseDown(NSEvent theEvent)
		{
			base.MouseDown(theEvent);
		}

		public override void Layout()
		{
			CGSize contentSize = GetContentSize();
			// The 5-point offset together with the controller's extra 10 points of height leaves a
			// 5-point margin above and below the table.
			TableView.Frame = new CGRect(0, 5, contentSize.Width, contentSize.Height);
		}
	}
}
