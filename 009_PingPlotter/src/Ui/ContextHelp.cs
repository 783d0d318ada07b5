/*
 * Shows help-tag popups through the shared NSHelpManager. Each distinct text gets one context
 * object, kept in two static dictionaries that are filled together so lookups work in both
 * directions. ShowHelpForView converts a view's bounds to screen coordinates and anchors the popup
 * at their horizontal middle. HideLastWindow hides the most recent application window whose
 * content view class name matches a string-table entry.
 */
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using App.Platform;


namespace Ui {
    public static class ContextHelp {
        private static NSHelpManager helpManager = NSHelpManager.SharedHelpManager();
        private static Dictionary<string, NSObject> contextsByText = new Dictionary<string, NSObject>();
        private static Dictionary<NSObject, string> textsByContext = new Dictionary<NSObject, string>();


        public static void ShowHelpForView(string text, NSView view) {
            // A null target view converts the rect into window coordinates, which the next line
            // turns into screen coordinates.
            var viewRect   = view.ConvertRectToView(view.Bounds, null);
            var screenRect = view.Window.ConvertRectToScreen(viewRect);
            var point      = new CGPoint(screenRect.GetMidX(), screenRect.Bottom);
            ShowHelp(text, point);
        }


        public static NSObject ShowHelp(string text, CGPoint point) {
            // Text is the key, so repeated calls with the same string reuse one registered context
            // instead of registering a new one.
            if (!contextsByText.TryGetValue(text, out var context)) {
                context = new NSObject();
                helpManager.SetContext(new NSAttributedString(text), context);
                contextsByText.Add(text, context);
                textsByContext.Add(context, text);
            }

            helpManager.ShowContext(context, point);
            return context;
        }

        public static void HideLastWindow() {
            var window = NSApplication.SharedApplication.DangerousWindows.LastOrDefault(candidate => {
                return candidate.ContentView?.Class.Name == StringTable.GetString683();
            });
            if (window != null) {
                window.IsVisible = false;
            }
        }
    }
}
