/*
 * Draws a red triangle marker at each comment's time, then the min/max markers, and shows a
 * comment's text in a popover when the pointer rests near one. Mouse moves record the pointer and
 * start a 100 ms timer. When the timer fires, the pointer's time is matched to a comment within
 * about ten pixels, and the popover is filled, sized and shown, or closed if nothing matches.
 * Leaving the view clears the pointer and closes the popover.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreText;
using Foundation;
using a;
using c;
using App.Platform;
using AppUi;
using Controls;
using Seldevel.Model;

namespace AlertLog.Views
{
	public class CommentMarkerView : GraphViewBase
	{
		NSTrackingArea trackingArea;
		readonly Lazy<CommentPopover> popover;
		/// <summary>
		/// Pointer position in window coordinates; CGPoint.Empty marks the pointer as outside the
		/// view, and ShowHoveredComment then closes the popover.
		/// </summary>
		CGPoint pointerLocation;
		NSTimer hoverTimer;
		float markerSize = 12f;

		static CGColor LineColor {
			get { return Assets.CoreColorExtensions.ToCGColor (ThemeColors.GetGridColor (AppearanceMonitor.GetAppearanceState ())); }
		}

		public CommentMarkerView (TimeGraphContainerView owner, Events.HostLatencyTracker model, Assets.LatencyGraph backing) : base (owner, model, backing)
		{
			popover = new Lazy<CommentPopover> (() => new CommentPopover ());
			backing.SetFont (new Native.TextMeasurer (new CTFont (StringTable.GetString565 (), (nfloat)10.5f)));
		}

		public override void DrawRect (CGRect dirtyRect)
		{
			var context = NSGraphicsContext.CurrentContext.GraphicsPort;
			var comments = GraphModel.GetComments2 (true);
			foreach (IComment comment in comments) {
				// XAtTime is measured from the plot area's left edge, which is also this view's
				// left edge in the container's layout, so it serves directly as a local x.
				nfloat x = Owner.XAtTime (comment.Date);
				context.MoveTo (x, 0);
				// Each marker is a triangle with its tip at y 0 on the comment's x and a base
				// markerSize wide at y markerSize.
				context.AddLineToPoint (x - markerSize / 2f, markerSize);
				context.AddLineToPoint (x + markerSize / 2f, markerSize);
				context.SetFillColor (NSColor.Red.ColorWithAlphaComponent (0.7f).CGColor);
				context.FillPath ();
			}
			GraphRenderer.DrawMinMaxMarkers (context, Bounds, LineColor);
		}

		public override void UpdateTrackingAreas ()
		{
			if (trackingArea != null) {
				RemoveTrackingArea (trackingArea);
			}
			// The old area is removed first so that one tracking area, matching the current
			// bounds, stays registered; ActiveAlways delivers moves even when the window is not
			// key.
			trackingArea = new NSTrackingArea (Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways, this, null);
			AddTrackingArea (trackingArea);
			base.UpdateTrackingAreas ();
		}

		public override void MouseMoved (NSEvent theEvent)
		{
			base.MouseMoved (theEvent);
			pointerLocation = theEvent.LocationInWindow;
			// A new timer is scheduled only when none is pending, so a burst of moves leads to one
			// lookup that uses the latest pointer position.
			if (hoverTimer == null || !hoverTimer.IsValid) {
				hoverTimer = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (100), OnHoverTimer);
			}
		}

		void ShowHoveredComment ()
		{
			if (pointerLocation == CGPoint.Empty) {
				ClosePopover ();
				return;
			}
			var time = Owner.TimeAtPoint (pointerLocation);
			// Tolerance is ten pixels' worth of time: a 600000 ms window over a 600-point plot
			// gives 1000 ms per point, so a comment within 10 s matches.
			var tolerance = TimeSpan.FromMilliseconds (GraphModel.GetWindow ().TotalMilliseconds / (double)Owner.GetPlotArea ().Width * 10d);
			var comment = GraphModel.FindCommentWithin (time, tolerance, true);
			if (comment != null) {
				nfloat x = Owner.XAtTime (comment.Date);
				var commentPopover = popover.Value;
				commentPopover.GetContentView ().SetText (new AttributedTextBuilder (comment.Text.Trim ()).Alignment (NSTextAlignment.Center).Color (NSColor.Text).LineHeight ((nfloat)1.1f).Build ());
				commentPopover.GetContentView ().SizeToFitText ();
				commentPopover.ContentSize = commentPopover.GetContentView ().Bounds.Size;
				commentPopover.Show (new CGRect (x, 0, 1, Bounds.Height), this, NSRectEdge.MinYEdge);
				if (commentPopover.GetContentView ().Window != null) {
					commentPopover.GetContentView ().Window.AlphaValue = 1f;
				}
			} else {
				ClosePopover ();
			}
		}

		void ClosePopover ()
		{
			// Checking IsValueCreated avoids building the popover just to close it.
			if (popover.IsValueCreated && popover.Value.Shown) {
				popover.Value.Close ();
			}
		}

		public override void MouseExited (NSEvent theEvent)
		{
			pointerLocation = CGPoint.Empty;
			ClosePopover ();
			base.MouseExited (theEvent);
		}

		void OnHoverTimer (NSTimer timer)
		{
			ShowHoveredComment ();
		}

		class CommentPopover : NSPopover
		{
			CommentLabelView contentView;

			public CommentLabelView GetContentView ()
			{
				return contentView;
			}

			public CommentPopover ()
			{
				var label = new CommentLabelView (StringTable.CachedString938 ());
				label.SetHorizontalInset (4);
				label.SetVerticalInset (3);
				contentView = label;
				ContentViewController = new NSViewController { View = contentView };
				// Transient behaviour lets AppKit close the popover when the user interacts
				// elsewhere.
				Behavior = NSPopoverBehavior.Transient;
			}
		}
	}
}
