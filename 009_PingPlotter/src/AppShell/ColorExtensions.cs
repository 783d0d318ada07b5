/*
 * Converts the Color2 cache type to an AppKit NSColor by way of its CGColor form.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Seldevel.Common;

namespace AppShell
{
	public static class ColorExtensions
	{
		public static NSColor ToNSColor (this Caching.Color2 color) {
			return NSColor.FromCGColor (Assets.CoreColorExtensions.ToCGColor (color));
		}
	}
}
