/*
 * Displays an HTML document in a titled, closable window through a LiteHtml view and an
 * HtmlWindowHost controller. Links the controller reports are passed to every handler added
 * through AddLinkHandler. A click with no handler registered is ignored.
 */
using System;
using AppKit;
using CoreGraphics;
using LiteHtmlSharp.Mac;
using App.Platform;

namespace Ui
{
    public class HtmlSupportWindow : LiteHtmlNSWindow
    {
        Action<String> linkHandler;

        public void AddLinkHandler(Action<String> value)
        {
            // Handlers combine into one multicast delegate, so adding the same one twice calls it
            // twice.
            linkHandler += value;
        }

        public void RemoveLinkHandler(Action<String> value)
        {
            linkHandler -= value;
        }

        public HtmlWindowHost Controller { get; private set; }

        /// <summary>
        /// Creates a new window.
        /// </summary>
        public HtmlSupportWindow(string html) : 
            base(CGRect.Empty, NSWindowStyle.Titled | NSWindowStyle.Closable, HtmlWindowHost.DefaultStyleSheet)
        {
            this.Controller = new HtmlWindowHost(this, this.LiteHtmlView, html, StringTable.BV(), null);
            this.Controller.HostRequested += new System.Action<String>(this.OnLinkRequested);
        }

        private void OnLinkRequested(string str)
        {
            this.linkHandler?.Invoke(str);
        }
    }
}
