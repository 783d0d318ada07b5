/*
 * A window that always accepts key status and lets AppKit rebuild the Tab-order key view loop as
 * its subviews change.
 */
using AppKit;
using CoreGraphics;

namespace Controls
{
	public class KeyViewLoopWindow : NSWindow
	{
		public KeyViewLoopWindow(CGRect frame,
			NSWindowStyle style = NSWindowStyle.DocModal)
			: base(frame, style, NSBackingStore.Buffered, false)
		{
			AutorecalculatesKeyViewLoop = true;
		}

		public override bool CanBecomeKeyWindow
		{
			get
			{
				return true;
			}
		}
	}
}
