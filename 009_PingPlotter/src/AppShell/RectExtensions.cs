/*
 * Converts between CGRect and SeldevelRect. Going to SeldevelRect casts each coordinate to float,
 * which narrows nfloat values.
 */
using CoreGraphics;
using CoreText;
using NGraphics;
using Seldevel.Common;

namespace AppShell
{
	public static class RectExtensions
	{
		public static SeldevelRect ToSeldevelRect (this CGRect rect) {return new SeldevelRect ((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);}

		public static CGRect ToCGRect (this SeldevelRect rect) {return new CGRect (rect.X, rect.Y, rect.Width, rect.Height);}
	}
}
