/*
 * Split view that, after every resize, widens the first pane to at least 50 points and the second
 * to at least 365.
 */
namespace AppUi
{
	using AppKit;
	using CoreGraphics;


	public class SidebarSplitView : NSSplitView
	{
		public const float MinSidebarWidth = 50;

		public override void ResizeSubviewsWithOldSize(CGSize oldSize)
		{
			base.ResizeSubviewsWithOldSize(oldSize);
			if (Subviews.Length > 1)
			{
				if (Subviews[0].Frame.Width < MinSidebarWidth)
				{
					Subviews[0].SetFrameSize(new CGSize(MinSidebarWidth, Subviews[0].Frame.Height));
					// The second pane is moved to start right after the widened first pane and the
					// divider, at 50 plus DividerThickness.
					Subviews[1].SetFrameOrigin(new CGPoint(MinSidebarWidth + DividerThickness, Subviews[1].Frame.Y));
				}
				if (Subviews[1].Bounds.Width < 365)
				{
					Subviews[1].SetFrameSize(new CGSize(365, Subviews[1].Frame.Height));
				}
			}
		}
	}
}
