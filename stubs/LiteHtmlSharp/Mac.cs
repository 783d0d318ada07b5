// Stand-in for LiteHtmlSharp's Mac views (not served): views of the Apple stand-in that keep the document they are given
// in their container and raise the clicks wired to it; nothing is laid out or drawn, so no element views are made.
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using LiteHtmlSharp.CoreGraphics;

namespace LiteHtmlSharp.Mac
{
    public class LiteHtmlNSView : NSView
    {
        public LiteHtmlNSView(CGRect frame, string masterCssData) : base(frame)
        {
            MasterCss = masterCssData;
        }

        public string MasterCss { get; }

        public CGContainer LiteHtmlContainer { get; } = new CGContainer();

        /// <summary>The views made for the document's custom tags (buttons, inputs).</summary>
        public List<NSView> ViewElements { get; } = new List<NSView>();

        public event Action<NSView> CustomTagViewHasSetup;

        /// <summary>The part of the document in view.</summary>
        public CGRect Viewport { get; private set; }

        public void LoadHtml(string html)
        {
            LiteHtmlContainer.Document.Html = html;
        }

        public void SetViewport(CGRect viewport)
        {
            Viewport = viewport;
        }
    }

    public class LiteHtmlNSWindow : NSWindow
    {
        public LiteHtmlNSWindow(CGRect rect, NSWindowStyle windowStyle, string masterCssData)
            : base(rect, windowStyle, NSBackingStore.Buffered, false)
        {
            LiteHtmlView = new LiteHtmlNSView(new CGRect(CGPoint.Empty, rect.Size), masterCssData);
            ContentView = LiteHtmlView;
        }

        public LiteHtmlNSView LiteHtmlView { get; }
    }

    public class LiteHtmlNSButton : NSButton
    {
        public string ID { get; set; }

        /// <summary>The element's value attribute.</summary>
        public string Value { get; set; }
    }

    public class LiteHtmlNSInput : NSTextField
    {
    }
}
