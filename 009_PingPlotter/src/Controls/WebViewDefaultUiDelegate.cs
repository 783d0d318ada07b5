/*
 * A WebView UI delegate that suppresses the page context menu by returning null and disables
 * dragging from or onto the page with empty action masks.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using WebKit;

namespace Controls
{
	public class WebViewDefaultUiDelegate : WebUIDelegate
	{
		public override NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
		{
			return null;
		}

		public override NSEventModifierMask UIDragSourceActionMask(WebView sender, CGPoint point)
		{
			return 0;
		}

		public override NSEventModifierMask UIGetDragDestinationActionMask(WebView sender, NSDraggingInfo draggingInfo)
		{
			return 0;
		}
	}
}
