/*
 * Screenshots a window by its window number and returns PNG bytes, or null when no image is
 * captured.
 */
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Controls {
	public static class WindowCapture {
		public static byte[] CaptureWindowImage(this NSWindow window) {
			var image = CGImage.ScreenImage((int)window.WindowNumber, CGRect.Null);

			if (image == null) {
				return null;
			}

			var image_rep = new NSBitmapImageRep(image);
			var data = image_rep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, null);
			return data.ToArray();
		}
	}
}
