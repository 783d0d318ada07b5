// Stand-in for the macOS WebKit framework (legacy WebView): nothing is loaded or shown; what is set is kept.
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace WebKit
{
    public class WebView : NSView
    {
        public WebView(CGRect frame, string frameName, string groupName) : base(frame)
        {
        }

        public event EventHandler<WebNavigationPolicyEventArgs> DecidePolicyForNavigation;

        public WebFrame MainFrame { get; } = new WebFrame();

        public WebScriptObject WindowScriptObject { get; } = new WebScriptObject();

        public NSObject EditingDelegate { get; set; }

        public WebUIDelegate UIDelegate { get; set; }

        public static void DecideUse(NSObject decisionToken)
        {
        }

        public static void DecideIgnore(NSObject decisionToken)
        {
        }
    }

    public class WebFrame : NSObject
    {
        public void LoadRequest(NSUrlRequest request)
        {
        }

        public void LoadHtmlString(string htmlString, NSUrl baseUrl)
        {
        }
    }

    public class WebScriptObject : NSObject
    {
        public NSObject WebScriptValueAtIndex(int index) => null;
    }

    public class WebUIDelegate : NSObject
    {
        public virtual NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems) => defaultMenuItems;

        public virtual NSEventModifierMask UIDragSourceActionMask(WebView sender, CGPoint point) => 0;

        public virtual NSEventModifierMask UIGetDragDestinationActionMask(WebView sender, NSDraggingInfo draggingInfo) => 0;
    }

    public class DomRange : NSObject
    {
    }

    public class WebNavigationPolicyEventArgs : EventArgs
    {
        public NSUrl OriginalUrl { get; set; }

        public NSObject DecisionToken { get; set; }
    }
}
