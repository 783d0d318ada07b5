// Stand-in for LiteHtmlSharp (HTML renderer, not served): holds the rendered document and raises the clicks the
// program wires; nothing is laid out or drawn, so element boxes stay empty.
using System;
using System.Collections.Generic;

namespace LiteHtmlSharp
{
    public class ElementInfo
    {
        public int PosX { get; set; }
        public int PosY { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class Document
    {
        readonly Dictionary<int, ElementInfo> _elements = new Dictionary<int, ElementInfo>();

        public string Html { get; internal set; }

        /// <summary>Lays the document out at that width: nothing is laid out here.</summary>
        public void Render(int maxWidth)
        {
        }

        public int Height() => 0;

        public int Width() => 0;

        public ElementInfo GetElementInfo(int tagIdent)
        {
            return _elements.TryGetValue(tagIdent, out var info) ? info : new ElementInfo();
        }
    }

    public class Container
    {
        public Func<string, bool> ShouldCreateElementCallback { get; set; }

        public Func<string, string, ElementInfo, int> CreateElementCallback { get; set; }

        /// <summary>Gives the text of a style sheet the document imports (url, base url).</summary>
        public Func<string, string, string> ImportCssRequest { get; set; }

        public event Action<string> AnchorClicked;

        /// <summary>The page asks for other HTML to be shown.</summary>
        public event Action<string> RenderHtmlRequested;

        /// <summary>The document's size once laid out.</summary>
        public event Action<LiteHtmlSize> DocumentSizeKnown;

        /// <summary>The document's title.</summary>
        public event Action<string> CaptionDefined;

        /// <summary>The size the document is laid out for.</summary>
        public LiteHtmlSize Size { get; set; }

        public Document Document { get; } = new Document();

        public void Render(string html)
        {
            Document.Html = html;
            RenderHtmlRequested?.Invoke(html);
        }

        /// <summary>
        /// What a click on a link in the rendered page does.
        /// </summary>
        public void ClickAnchor(string href)
        {
            AnchorClicked?.Invoke(href);
        }
    }

    /// <summary>A size in the document's pixels.</summary>
    public readonly struct LiteHtmlSize(double width, double height)
    {
        public double Width { get; } = width;

        public double Height { get; } = height;

        public global::CoreGraphics.CGSize ToCGSize() => new global::CoreGraphics.CGSize(Width, Height);
    }

    public struct web_color
    {
        public byte red;
        public byte green;
        public byte blue;
        public byte alpha;
    }
}
