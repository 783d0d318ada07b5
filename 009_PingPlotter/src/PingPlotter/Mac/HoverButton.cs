using AppKit;
using AppUi;
using Foundation;

namespace PingPlotter.Mac
{
	/// <summary>
	/// A borderless button that takes its hover colours and shows its cursor while the mouse is over it.
	/// </summary>
	public class HoverButton : NSButton
	{
		private NSTrackingArea trackingArea;
		private bool hovered;
		private NSColor backgroundColor;
		private NSColor foregroundColor;

		public NSCursor Cursor { get; set; }

		public NSColor HoverBackgroundColor { get; set; }

		public NSColor HoverForegroundColor { get; set; }

		public NSColor BackgroundColor
		{
			get => backgroundColor;
			set { backgroundColor = value; ApplyColors(); }
		}

		public NSColor ForegroundColor
		{
			get => foregroundColor;
			set { foregroundColor = value; ApplyColors(); }
		}

		public override void UpdateTrackingAreas()
		{
			base.UpdateTrackingAreas();
			if (trackingArea != null)
			{
				RemoveTrackingArea(trackingArea);
			}
			trackingArea = new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
			AddTrackingArea(trackingArea);
		}

		public override void ResetCursorRects()
		{
			if (Cursor != null)
			{
				AddCursorRect(Bounds, Cursor);
			}
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			hovered = true;
			ApplyColors();
		}

		public override void MouseExited(NSEvent theEvent)
		{
			hovered = false;
			ApplyColors();
		}

		private void ApplyColors()
		{
			((NSButtonCell)Cell).BackgroundColor = hovered ? HoverBackgroundColor : BackgroundColor;
			NSColor textColor = hovered ? HoverForegroundColor : ForegroundColor;
			if (textColor != null && AttributedTitle != null)
			{
				var title = new NSMutableAttributedString(AttributedTitle);
				AttributedStringHelper.SetForegroundColor(title, textColor);
				AttributedTitle = title;
			}
			NeedsDisplay = true;
		}
	}
}
