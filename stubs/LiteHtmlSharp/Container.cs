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

        public ElementInfo GetElementInfo(int tagIdent)
        {
            return _elements.TryGetValue(tagIdent, out var info) ? info : new ElementInfo();
        }
    }

    public class Container
    {
        public Func<string, bool> ShouldCreateElementCallback { get; set; }

        public Func<string, string, ElementInfo, int> CreateElementCallback { get; set; }

        public event Action<string> AnchorClicked;

        public Document Document { get; } = new Document();

        public void Render(string html)
        {
            Document.Html = html;
        }

        /// <summary>
        /// What a click on a link in the rendered page does.
        /// </summary>
        public void ClickAnchor(string href)
        {
            AnchorClicked?.Invoke(href);
        }
    }
}
