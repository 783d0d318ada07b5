// Stand-in for LiteHtmlSharp's CoreGraphics container (not served): the container the Mac views render with; it keeps its
// default font and the image loader it is given, and draws nothing.
using System;
using global::CoreGraphics;

namespace LiteHtmlSharp.CoreGraphics
{
    public class ImageHolder
    {
        public CGImage Image { get; set; }

        public CGSize Size { get; set; }
    }

    public class CGContainer : Container
    {
        public int DefaultFontSize { get; set; } = 13;

        public string DefaultFontName { get; set; } = "Helvetica";

        public web_color DefaultFontColor { get; set; } = new web_color { alpha = 255 };

        /// <summary>Gives an image the document shows, by its url.</summary>
        public Func<string, ImageHolder> LoadImageCallback { get; set; }
    }
}
