/*
 * In anchored time-window mode only, draws translucent bands along the top and bottom edges over
 * the focused time span, with dashed vertical lines at its two edges. CalculateDisplayBounds turns
 * ResolvedStart and ResolvedEnd into x positions from how far each lies before the model's start
 * time, as a fraction of the window, measured from the right edge. For example, width 600, window
 * 10 minutes, start 5 minutes back and end 1 minute back give 0.5 → 300 and 0.1 → 540, a 240-point
 * span.
 */
using AppKit;
using CoreGraphics;
using System;
using System.Drawing;
using c;
using a;
using Controls;
using App.Platform;

namespace PingPlotter.Mac
{
	[System.Reflection.ObfuscationAttribute(ApplyToMembers=true)] public class TimeGraphFocusView : GraphViewBase
	{
		public const float THICK_FOCUS_BORDER = 12f;

		public TimeGraphFocusView (TimeGraphContainerView timegraphView, Events.HostLatencyTracker tgvm, Assets.LatencyGraph backing) : base(timegraphView, tgvm, backing)
		{
		}

		public override void ResetCursorRects ()
		{
			base.ResetCursorRects ();
		}

		private void UpdateResizeHandles (CGRect displayBounds) {
			DiscardCursorRects ();

			// Each resize cursor area is 8 points wide, centred on one edge of the span, and
			// covers the full height.
			AddCursorRect (new CGRect (displayBounds.Left - 4, 0, 8, Bounds.Height), NSCursor.ResizeLeftRightCursor);
			AddCursorRect (new CGRect (displayBounds.Right - 4, 0, 8, Bounds.Height), NSCursor.ResizeLeftRightCursor);
		}
		private CGRect CalculateDisplayBounds () {
			nfloat timeInViewStart = (nfloat)(GraphModel.GetStartTime() - GraphModel.GetState().ResolvedStart).Ticks / (nfloat)GraphModel.GetWindow ().Ticks;
			nfloat displayBoundsLeft = NMath.Round (Bounds.Width - Bounds.Width * timeInViewStart);
			nfloat timeInViewEnd = (nfloat)(GraphModel.GetStartTime() - GraphModel.GetState().ResolvedEnd).Ticks / (nfloat)GraphModel.GetWindow ().Ticks;
			nfloat displayBoundsRight = NMath.Round (Bounds.Width - Bounds.Width * timeInViewEnd);

			CGRect displayBounds = new CGRect (displayBoundsLeft, 0, displayBoundsRight - displayBoundsLeft, Bounds.Height);
			return displayBounds;
		}
		public override void DrawRect (CGRect dirtyRect)
		{
			// In any other mode nothing is drawn.
			if(GraphModel.GetState ().Mode != Events.TimeWindow.TimeWindowMode.Anchored)
			{
				return;
			}

			var ctx = NSGraphicsContext.CurrentContext.GraphicsPort;

			CGRect displayBounds = CalculateDisplayBounds ();
			nfloat displayBoundsLeft = displayBounds.Left;
			nfloat displayBoundsRight = displayBounds.Right;
			nfloat gripWidth = THICK_FOCUS_BORDER;

			// Lines drawn at half the grip width, and stroked 12 wide, fill 12-point bands at top
			// and bottom. They extend 1 point past each edge.
			ctx.MoveTo(displayBoundsLeft - 1, gripWidth / 2);
			ctx.AddLineToPoint (displayBoundsRight + 1, gripWidth / 2);
			nfloat topY = (Bounds.Height - gripWidth / 2);
			ctx.MoveTo(displayBoundsLeft - 1, topY);
			ctx.AddLineToPoint (displayBoundsRight + 1, topY);
			// The bands use the StringTable colour at 0.35 opacity; the edge lines use it at 0.6.
			ctx.SetStrokeColor (Assets.CoreColorExtensions.ToCGColor (Caching.Color2.FromHexString (StringTable.GetString579 (), 0.35f)));

			// Clears any dash pattern so the bands are solid.
			ctx.SetLineDash (0, null);
			ctx.SetLineWidth (gripWidth);
			ctx.StrokePath ();

			// Each edge line runs only between the two bands.
			ctx.MoveTo(displayBoundsLeft, Bounds.Height - gripWidth);
			ctx.AddLineToPoint (displayBoundsLeft, gripWidth);

			ctx.MoveTo(displayBoundsRight, Bounds.Height - gripWidth);
			ctx.AddLineToPoint (displayBoundsRight, gripWidth);


			ctx.SetStrokeColor (Assets.CoreColorExtensions.ToCGColor (Caching.Color2.FromHexString (StringTable.GetString579 (), 0.6f)));
			// Edge lines alternate 4 points drawn and 4 points blank.
			ctx.SetLineDash (0, new nfloat [] {4, 4});
			ctx.SetLineWidth (1);
			ctx.StrokePath ();
		}
	}
}
