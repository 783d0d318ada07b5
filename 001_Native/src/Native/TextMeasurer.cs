/*
 * Measures and draws single lines of text in one CoreText font. The constructor reads the font's
 * metrics and builds one shared attribute set, which Measure uses to size strings and DrawText
 * uses to draw them. DrawText changes only the colour in that attribute set, which does not affect
 * the measured size.
 */
using System;

using CoreGraphics;
using CoreText;

using Foundation;

using Resources;

namespace Native
{
	public class TextMeasurer
	{
		//
		// Static
		//
		static bool antiAliasing = false;

		//
		// Properties
		//
		public CGColor ForegroundColor {
			get {
				return textColor;
			}
			set {
				textColor = value;
			}
		}

		public nfloat LineHeight {
			get;
			private set;
		}

		public nfloat CapHeightMetric {
			get;
			private set;
		}

		public nfloat XHeightMetric {
			get;
			private set;
		}

		public nfloat DescentMetric {
			get;
			private set;
		}

		public nfloat SpaceWidth {
			get;
			private set;
		}

		public nfloat BoundingHeight {
			get;
			private set;
		}

		/// <summary>
		/// Opaque black. Setting ForegroundColor takes effect on the next DrawText, which copies
		/// the colour into the attributes.
		/// </summary>
		CGColor textColor = new CGColor (0f, 0f, 0f);

		CTFont uiFont;
		CTStringAttributes attributes;

		//
		// Static
		//
		public static bool SmoothText {
			get {
				return antiAliasing;
			}
			set {
				antiAliasing = value;
			}
		}

		public TextMeasurer (CTFont font)
		{
			uiFont = font;
			DescentMetric = uiFont.DescentMetric;
			CapHeightMetric = uiFont.CapHeightMetric;
			XHeightMetric = uiFont.XHeightMetric;
			// For example, an ascent of 10 and a descent of 3 give a line height of 7.
			LineHeight = NMath.Abs (uiFont.AscentMetric - uiFont.DescentMetric);
			BoundingHeight = uiFont.BoundingBox.Height;

			// This has to be set before SpaceWidth is computed, because Measure reads these
			// attributes.
			attributes = new CTStringAttributes {
				Font = uiFont,
				ForegroundColor = ForegroundColor
			};

			SpaceWidth = Measure (StringTable.GetText7 ()).Width;
		}

		public CGSize Measure (string s)
		{
			return new NSAttributedString (s, attributes).Size;
		}

		public nfloat MeasureWidth (string s)
		{
			return Measure (s).Width;
		}

		public double MeasureWidthValue (string s)
		{
			return (double)(Measure (s).Width);
		}

		public void DrawRightAligned (CGContext ctx, string s, nfloat x, nfloat y, CGColor color = null) => DrawRightAligned (ctx, s, x, y, XHeightMetric, color);

		public void DrawRightAligned (CGContext ctx, string s, nfloat x, nfloat y, nfloat height, CGColor color = null)
		{
			// The text is drawn starting its own width to the left of x, so it ends at x. For
			// example, with x = 100 and a width of 40, drawing starts at 60.
			var sw = Measure (s).Width;
			DrawText (ctx, s, x - sw, y, height, color);
		}

		public void DrawText (CGContext ctx, string s, nfloat x, nfloat y, CGColor color = null)
			=> DrawText (ctx, s, x, y, XHeightMetric, color);

		public void DrawText (CGContext ctx, string s, nfloat x, nfloat y, nfloat height, CGColor color = null)
		{
			ctx.SaveState ();
			// The origin moves to x and y + height, and the y axis is then flipped, so the line's
			// baseline sits there. The default height is XHeightMetric.
			ctx.TranslateCTM (x, y + height);
			ctx.ScaleCTM (1f, -1f);

			// Apply the text matrix. Have to do this after the flip, as we are
			// filling the inverted glyphs.
			ctx.TextMatrix = CGAffineTransform.MakeIdentity ();
			// This replaces the colour in the shared attributes, so it stays set for later calls.
			// A null color falls back to ForegroundColor.
			attributes.ForegroundColor = color ?? ForegroundColor;
			var attributedString = new NSAttributedString(s, attributes);

			// Antialiasing
			if (SmoothText) {
				// These switches are only ever turned on, and only when the static SmoothText is
				// true.
				ctx.SetAllowsAntialiasing (true);
				ctx.SetShouldAntialias (true);
				ctx.SetAllowsFontSmoothing (true);
				ctx.SetShouldSmoothFonts (true);
			}

			using (var ctline = new CTLine (attributedString))
				ctline.Draw(ctx);

			ctx.RestoreState ();
		}
	}
}
