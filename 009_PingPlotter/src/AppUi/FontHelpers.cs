/*
 * Gives a font whose digits all share one width. It first tries the system monospaced-digit font,
 * then a descriptor with the monospace trait, and returns the input font unchanged if both
 * attempts throw.
 */
using System;
using AppKit;
using App.Platform;


namespace AppUi
{
	public static class FontHelpers
	{
		public static NSFont MonospacedSystemFont(nfloat size, nfloat? weight=null)
		{
			return ToMonospacedDigits(NSFont.SystemFontOfSize(size), weight);
		}
		
		public static NSFont ToMonospacedDigits(NSFont font, nfloat? weight=null)
		{
			try
			{
				var size = font.PointSize;
				
				return NSFont.MonospacedDigitSystemFontOfSize(size, weight ?? NSFontWeight.Regular);
			}
			catch
			{
				// Do nothing, fall through for fallback approaches.
			}
		
			try
			{
				var fd = font.FontDescriptor.FontDescriptorWithSymbolicTraits(AppKit.NSFontSymbolicTraits.MonoSpaceTrait);
				
				if (weight != null)
				{
					var d = new Foundation.NSMutableDictionary();
					// The requested weight is added as an extra descriptor attribute under a key
					// taken from StringTable.
					d.Add(new Foundation.NSString(StringTable.GetString429()), new Foundation.NSNumber(weight.Value));
					
					fd = fd.FontDescriptorByAddingAttributes(d);
				}
				
				return NSFont.FromDescription(fd, font.PointSize);
			}
			catch
			{
				// Do nothing, fall through for fallback approaches.
			}
		
			return font;
		}
	}
}
