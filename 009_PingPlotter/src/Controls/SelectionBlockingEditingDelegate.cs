/*
 * A WebView editing delegate that answers false to every proposed selection change, so text in the
 * page cannot be selected.
 */
using Foundation;
using ObjCRuntime;
using AppKit;
using WebKit;
using CoreGraphics;
using AppShell;

namespace Controls
{
	public class SelectionBlockingEditingDelegate : NSObject
	{
		[Export("webView:shouldChangeSelectedDOMRange:toDOMRange:affinity:stillSelecting:")]
		public bool ShouldChangeSelectedDomRange(WebView webView, DomRange currentRange, DomRange proposedRange,
			NSSelectionAffinity affinity, bool stillSelecting)
		{
			return false;
		}
	}
}
