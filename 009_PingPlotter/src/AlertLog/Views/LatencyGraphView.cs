/*
 * Draws the frame, header text, axis labels and close icon of one host's latency graph, and
 * reports presses on that icon. The constructor measures sample strings with a 10.5-point font and
 * stores the results in the container's top and right padding. DrawRect reads that padding for
 * every line and label it places. DrawRect also records where it drew the close icon in
 * m_closeBoxFrame, and MouseMoved and MouseDown hit-test against the rectangle from the most
 * recent draw.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreText;
using Foundation;
using System.Linq;
using c;
using a;
using App.Platform;
using AppShell;
using Controls;
using L = LocalizationResources.Strings;

namespace AlertLog.Views
{
	public class LatencyGraphView : GraphViewBase
	{
		/// <summary>
		/// Raised from MouseDown with the original event when the press lands inside the close
		/// icon's rectangle; the event then still goes to the base handler.
		/// </summary>
		public event Action<NSEvent> ClickHandler;
		/// <summary>
		/// Used both for the constructor's padding sizes and for every text placement in DrawRect,
		/// so a different font changes the reserved margins as well as the labels.
		/// </summary>
		public Native.TextMeasurer Measurer;
		/// <summary>
		/// π/2 radians as a float. DrawRect rotates by minus this for the left axis title and by
		/// plus this for the right one.
		/// </summary>
		const float QUARTER_TURN = 1.5707964f;

		/// <summary>
		/// Rebuilt on every DrawRect pass from the current width, so hit-tests always use the
		/// position of the last drawn icon.
		/// </summary>
		private CGRect m_closeBoxFrame;
		/// <summary>
		/// Backing field for CloseButtonHover, set by MouseMoved.
		/// </summary>
		bool m_hoverClose;
		public LatencyGraphView (TimeGraphContainerView timegraphView, Events.HostLatencyTracker tgvm, Assets.LatencyGraph backing) : base (timegraphView, tgvm, backing)
		{
			Measurer = new Native.TextMeasurer (new CTFont (StringTable.GetString565 (), 10.5f));
			
			// The top padding is one measured text line plus 3 points, leaving room for the header
			// row; for example, a height of 13 gives a top padding of 16.
			nfloat extendedDescHeight = Measurer.Measure (StringTable.GetString580 ()).Height;
			timegraphView.padding.Top = (double)(extendedDescHeight + 3f);
			// The right padding is a measured string's width plus 2, reserving the column where
			// DrawRect prints the packet-loss value at padding.Right minus 2 from the right edge.
			timegraphView.padding.Right = (double)(Measurer.Measure (StringTable.GetString581 ()).Width + 2);
		}


		/// <summary>
		/// A positive position appends the StringTable.aj() text, the hop label, another
		/// StringTable.aj() and the position number to the host's full display name; zero or less
		/// gives the bare name.
		/// </summary>
		string TargetDisplayName {
			get {
				if(GraphModel.GetPosition() > 0)
				{
					return GraphModel.GetHost2().FullDisplayName + StringTable.aj () + LocalizationResources.Strings.TimeGraphHopLabel + StringTable.aj () + GraphModel.GetPosition().ToString();
				}
				return GraphModel.GetHost2().FullDisplayName;
			}
		}

		/// <summary>
		/// A positive ScaleSampleTimesMS wins; zero or a negative setting falls back to the model's
		/// latency. DrawRect prints this value, rounded to two decimals, as the top latency-axis
		/// label.
		/// </summary>
		public float GetSampleTimeScale ()
		{
			if(GraphRenderer.settings.ScaleSampleTimesMS > 0) { return GraphRenderer.settings.ScaleSampleTimesMS; } 
			return GraphModel.GetLatency ();
		}

		/// <summary>
		/// Lines are stroked inside one saved state. Text and the icon are drawn next, in the
		/// untransformed context. The two vertical axis titles are drawn last, each in its own
		/// rotated state that is restored afterward.
		/// </summary>
		public override void DrawRect (CGRect dirtyRect)
		{
			var ctx = NSGraphicsContext.CurrentContext.GraphicsPort;

			ctx.SaveState ();
			// A half-point shift centres the 0.5-wide lines on pixel rows so they don't smear
			// across two rows.
			ctx.TranslateCTM (.5f, .5f);
			ctx.SetLineWidth (0.5f);
			ctx.MoveTo (0, 0);
			ctx.AddLineToPoint (Bounds.Width, 0);

			ctx.SetStrokeColor (Assets.CoreColorExtensions.ToCGColor (ThemeColors.kQ));
			ctx.StrokePath ();

			// Half the bottom padding. The vertical axes run this far below the plot, and the
			// bottom axis starts this far left of the plot, giving small overhangs; a
			// padding.Bottom of 20 gives 10-point overhangs.
			nfloat secondLineAdjust = (nfloat)Owner.padding.Bottom / 2f;
			// The path starts at the plot's top-right corner and runs left along the top edge.
			// Later segments continue from the top-left corner.
			ctx.MoveTo (Bounds.Width - (nfloat)Owner.padding.Right, (nfloat)Owner.padding.Top);
			ctx.AddLineToPoint ((nfloat)Owner.padding.Left, (nfloat)Owner.padding.Top);
			
			// These stay at zero when the guide is hidden, so the latency labels and the left axis
			// sit directly under the top padding.
			nfloat jitterHeight = 0;
			string jitterTar = StringTable.M ();
			nfloat jitterTopOffset = 0;
			if(Owner.GetGridModel ().ShowGuide) {
				// The jitter graph fills the top of the plot. Its height plus 6 points pushes the
				// latency area's labels and left axis down below it.
				jitterHeight = Owner.GetGridModel ().Bounds.Height + 6f;

				var jitterGraphBounds = Owner.GetGridModel ().Bounds;

				// A fixed jitter scale, or a target line above the automatic scale, switches the
				// label to the target-line value placed at its height.
				if(GraphRenderer.settings.ScaleJitterMS > 0 || GraphRenderer.settings.JitterGraphTargetLine > Owner.GetGridModel ().JitterScale)
				{
					jitterTar = GraphRenderer.settings.JitterGraphTargetLine.ToString();
					// Worked example: target 5, scale 10 and graph height 40 give round(0.5 × 40)
					// = 20. That becomes 40 − 20 = 20 from the top, minus half a text height (say
					// 6), so 14.
					jitterTopOffset = (nfloat)(Math.Round(GraphRenderer.settings.JitterGraphTargetLine / Owner.GetGridModel ().JitterScale * jitterGraphBounds.Height));
					jitterTopOffset = jitterGraphBounds.Height - jitterTopOffset;
					jitterTopOffset -= Measurer.Measure (StringTable.GetString582 ()).Height / 2f;
					// A negative offset means the target sits above the jitter graph. For example,
					// target 15 with scale 10 gives 40 − 60 − 6. In that case the label falls back
					// to the scale value, rounded to two decimals and pinned to the top.
					if(jitterTopOffset < 0)
					{
						jitterTar = Math.Round ((double)(GraphRenderer.settings.ScaleJitterMS > 0 ? GraphRenderer.settings.ScaleJitterMS : Owner.GetGridModel ().JitterScale), 2).ToString ();
						jitterTopOffset = 0;
					}
				}
				else
				{
					// With no fixed scale and the target within range, the label shows the
					// automatic jitter scale.
					jitterTar = Math.Round ((double)Owner.GetGridModel ().JitterScale, 2).ToString ();
				}

				ctx.SetStrokeColor (Assets.CoreColorExtensions.ToCGColor (ThemeColors.H (AppearanceMonitor.GetAppearanceState ()).a ()));
				// Traces the jitter graph's left and bottom edges as part of the same path. It
				// then moves to the top of the latency area so the left axis resumes below the
				// gap.
				ctx.AddLineToPoint ((nfloat)Owner.padding.Left, (nfloat)Owner.padding.Top + Owner.GetGridModel ().Bounds.Height);

				ctx.AddLineToPoint (Bounds.Width - (nfloat)Owner.padding.Right, (nfloat)Owner.padding.Top + Owner.GetGridModel ().Bounds.Height);

				ctx.MoveTo((nfloat)Owner.padding.Left, (nfloat)Owner.padding.Top + jitterHeight);
			}

			// The left axis runs down to secondLineAdjust past the plot's bottom edge.
			ctx.AddLineToPoint ((nfloat)Owner.padding.Left, Bounds.Height + secondLineAdjust - (nfloat)Owner.padding.Bottom);
			
			// The bottom axis ends with a short downward tick at its right end.
			ctx.MoveTo (((nfloat)Owner.padding.Left) - secondLineAdjust, Bounds.Height - (nfloat)Owner.padding.Bottom);
			
			ctx.AddLineToPoint (Bounds.Width - (nfloat)Owner.padding.Right, Bounds.Height - (nfloat)Owner.padding.Bottom);
			ctx.AddLineToPoint (Bounds.Width - (nfloat)Owner.padding.Right, Bounds.Height + secondLineAdjust - (nfloat)Owner.padding.Bottom);
			
			ctx.SetStrokeColor (Assets.CoreColorExtensions.ToCGColor (ThemeColors.kp));
			
			// Every segment added since the earlier stroke is drawn in one colour, ThemeColors.kp.
			ctx.StrokePath ();
			
			// Restoring here drops the half-point shift and the line width before text is drawn.
			ctx.RestoreState ();

			string displayName = TargetDisplayName;
			var nameSize = Measurer.Measure (displayName);
			Measurer.DrawText (ctx, displayName, 30, 0, nameSize.Height, NSColor.ControlText.CGColor);

			var closeText = GraphModel.FormatWindowLabel ();
			var closeSize = Measurer.Measure (closeText);

			// The icon is a square whose side is the window label's height minus 2. It sits 19
			// points in from the right edge and 3 points down, and the label ends 3 points left of
			// it.
			nfloat closeSideLength = closeSize.Height - 2;
			Measurer.DrawRightAligned (ctx, closeText, Bounds.Width - (nfloat)19 - closeSideLength - 3, 0, closeSize.Height, NSColor.ControlText.CGColor);

			m_closeBoxFrame = new CGRect (Bounds.Width - (nfloat)19 - closeSideLength, (nfloat)3, closeSideLength, closeSideLength);
			var closeImage = AppDelegate.LoadImage (StringTable.GetString583 ()).AsCGImage (ref m_closeBoxFrame, null, (NSDictionary)null);
			ctx.InterpolationQuality = CGInterpolationQuality.High;
			ctx.DrawImage (m_closeBoxFrame, closeImage);

			if(Owner.GetGridModel ().ShowGuide) {
				var jitterTarSize = Measurer.Measure (jitterTar);
				Measurer.DrawRightAligned (ctx, jitterTar, (nfloat)Owner.padding.Left - 1, (nfloat)Owner.padding.Top + jitterTopOffset, jitterTarSize.Height - 2, Assets.CoreColorExtensions.ToCGColor (ThemeColors.H (AppearanceMonitor.GetAppearanceState ()).a ()));
			}
			// Rounds to two decimals via ×100: 123.456 becomes 12345.6, then 12346, then 123.46.
			var sampleTimeScale = Convert.ToString (Math.Round (GetSampleTimeScale () * 100) / 100);
			var sampleTimeSize = Measurer.Measure (sampleTimeScale);
			Measurer.DrawRightAligned (ctx, sampleTimeScale, (nfloat)Owner.padding.Left - 1, (nfloat)Owner.padding.Top + jitterHeight, sampleTimeSize.Height - 2, NSColor.ControlText.CGColor);

			var y1MsItem = StringTable.GetString582 ();
			var y1Size = Measurer.Measure (y1MsItem);
			nfloat y1Pos = (Bounds.Height - (nfloat)Owner.padding.Bottom - y1Size.Height);
			// The bottom label sits just above the bottom axis. It is drawn only when 4 points
			// plus one top-label height still fit between it and the top padding.
			if(y1Pos - 4 - sampleTimeSize.Height > Owner.padding.Top)
			{
				Measurer.DrawRightAligned (ctx, y1MsItem, (nfloat)Owner.padding.Left - 1, y1Pos, y1Size.Height - 2, NSColor.ControlText.CGColor);
			}

			string pcLostStr = string.Empty;
			if(GraphRenderer.settings.GraphPacketLoss)
			{
				int pacpc = GraphRenderer.settings.LostPacketPc;
				// A LostPacketPc of −1 yields an empty string, which also suppresses the
				// right-side title further down.
				pcLostStr = pacpc == -1 ? string.Empty : pacpc.ToString ();
			}
			var pclSize = Measurer.Measure (pcLostStr);
			Measurer.DrawText (ctx, pcLostStr, Bounds.Width - (nfloat)Owner.padding.Right + 2, (nfloat)Owner.padding.Top + jitterHeight, pclSize.Height - 2, Assets.CoreColorExtensions.ToCGColor (ThemeColors.kP));

			ctx.SaveState ();
			// Rotating and shifting by the view height makes x measure distance along the view's
			// height, so the title is laid out along the left margin.
			ctx.RotateCTM (-QUARTER_TURN);
			ctx.TranslateCTM (-Bounds.Height, 0);


			// Span left for the title: for example, 300 − 2 × 13 − 20 − 20 − 0 = 234 points.
			double latencyAxisMaxWidth = Bounds.Height - sampleTimeSize.Height*2 - Owner.padding.Top - Owner.padding.Bottom - jitterHeight;
			string latencyAxisStr = L.TimeGraphLatencyAxisLabel;
			var latencyAxisSize = Measurer.Measure (latencyAxisStr);
			// Falls back to the short label when the full one is too long. Nothing is drawn if
			// even the short one doesn't fit.
			if(latencyAxisSize.Width > latencyAxisMaxWidth)
			{
				latencyAxisStr = L.TimeGraphLatencyAxisLabelShort;
				latencyAxisSize = Measurer.Measure (latencyAxisStr);
			}
			if(latencyAxisSize.Width <= latencyAxisMaxWidth)
			{
				// Centres the title within the available span, offset by the bottom padding and
				// one label height.
				nfloat latencyAxisX = (nfloat)(latencyAxisMaxWidth / 2 + Owner.padding.Bottom + (double)sampleTimeSize.Height - latencyAxisSize.Width / 2); 
				nfloat latencyAxisY = (nfloat)Math.Round (Owner.padding.Left -latencyAxisSize.Height - 2);
				nfloat latencyAxisHeight = (nfloat)Math.Round (latencyAxisSize.Height - 2);
				Measurer.DrawText (ctx, latencyAxisStr, latencyAxisX, latencyAxisY, latencyAxisHeight, NSColor.ControlText.CGColor);
			}
			
			ctx.RestoreState ();

			// The right title appears only when packet loss is graphed and there is a value
			// string.
			if(GraphRenderer.settings.GraphPacketLoss && !string.IsNullOrEmpty (pcLostStr))
			{
				ctx.SaveState ();
				// The opposite rotation, shifted by the view width, lays the title along the right
				// margin.
				ctx.RotateCTM (QUARTER_TURN);
				ctx.TranslateCTM (0, -Bounds.Width);

				double packetLossAxisMaxWidth = Bounds.Height - pclSize.Height - Owner.padding.Top - Owner.padding.Bottom - jitterHeight;
				string packetLossAxisStr = L.TimeGraphPacketLossLabel;
				var packetLossAxisSize = Measurer.Measure (packetLossAxisStr);
				if(packetLossAxisSize.Width > packetLossAxisMaxWidth)
				{
					packetLossAxisStr = L.TimeGraphPacketLossLabelShort;
					packetLossAxisSize = Measurer.Measure (packetLossAxisStr);
				}
				if(packetLossAxisSize.Width <= packetLossAxisMaxWidth)
				{
					nfloat packetLossAxisX = (nfloat)Math.Round (packetLossAxisMaxWidth / 2 - (double)(packetLossAxisSize.Width / 2) + (double)pclSize.Height + Owner.padding.Top + jitterHeight);
					// Centres the title across the right padding column.
					nfloat packetLossAxisY = (nfloat)Math.Round ((double)Owner.padding.Right / 2 - (double)(packetLossAxisSize.Height / 2));
					nfloat packetLossAxisHeight = (nfloat)Math.Round (packetLossAxisSize.Height - 2);
					Measurer.DrawText (ctx, packetLossAxisStr, packetLossAxisX, packetLossAxisY, packetLossAxisHeight, Assets.CoreColorExtensions.ToCGColor (ThemeColors.ko));
				}
		
				ctx.RestoreState ();
			}
		}

		bool CloseButtonHover {
			get {
				return m_hoverClose;
			}set {
				m_hoverClose = value;
			}
		}

		
		/// <summary>
		/// A redraw is requested only when the pointer is inside the icon. Leaving it clears the
		/// flag without a redraw.
		/// </summary>
		public override void MouseMoved (NSEvent theEvent)
		{
			// Passing null converts from window coordinates, the same space in which
			// m_closeBoxFrame was measured.
			var cp = ConvertPointFromView (theEvent.LocationInWindow, null);
			if(m_closeBoxFrame.Contains (cp)) {
				CloseButtonHover = true;
				NeedsDisplay = true;
			}
			else
			{
				CloseButtonHover = false;
			}
		}
		
		public override void MouseDown (NSEvent theEvent)
		{
			var cp = ConvertPointFromView (theEvent.LocationInWindow, null);
			if(m_closeBoxFrame.Contains (cp)) {
				ClickHandler(theEvent);
			}
			base.MouseDown (theEvent);
		}
	}
}
