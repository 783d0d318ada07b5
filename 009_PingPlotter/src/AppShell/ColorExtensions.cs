using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Seldevel.Common;

namespace AppShell
{
	public static class ColorExtensions
	{
		public static NSColor ToNSColor (this c.ColorFactory color) {
			return NSColor.FromCGColor (F.ColorConverter.A (color));
		}
	}
}
