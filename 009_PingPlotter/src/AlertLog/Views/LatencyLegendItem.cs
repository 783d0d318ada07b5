/*
 * Draws one latency legend entry: a rounded rectangle filled with the entry's color, with its
 * label centered horizontally on it. SetLabel and SetFillColor replace what the next DrawRect
 * uses, and every instance shares one static text measurer.
 */
using AppKit;
using Controls;
using CoreGraphics;

namespace AlertLog.Views
{
	public class LatencyLegendItem : DraggableView
	{
		public new string CursorActive()
		{
			return this.label;
		}

		public void SetLabel(string c)
		{
			// Only a changed label marks the view for redraw, so repeated identical calls do no
			// extra drawing.
			if (this.label != c)
			{
				this.label = c;
				ViewExtensions.MarkNeedsDisplay(this);
			}
		}

		private NSColor fillColor;
		private string label;
		private CoreGraphics.CGColor textColor = Assets.CoreColorExtensions.ToCGColor(Caching.Color2.FromFloatRgba(0f, 0f, 0.25f, 1f));

		public LatencyLegendItem(NSColor color) : base(true)
		{
			this.fillColor = color;
		}

		public void SetFillColor(NSColor c)
		{
			this.fillColor = c;
		}

		public override void DrawRect(CGRect rect)
		{
			this.fillColor.SetFill();

			NSBezierPath.FromRoundedRect(this.Bounds, 8, 8).Fill();

			var size = textLayout.Measure(this.CursorActive());

			textLayout.DrawText(
				NSGraphicsContext.CurrentContext.GraphicsPort,
				this.CursorActive(),
				this.Bounds.Width / 2 - size.Width / 2,
				11,
				0,
				textColor
			);
		}

		private static Native.TextMeasurer textLayout = new Native.TextMeasurer(new CoreText.CTFont(NSFont.SystemFontOfSize(0).FontName, 11));
	}
}
