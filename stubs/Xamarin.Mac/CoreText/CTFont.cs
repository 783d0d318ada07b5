// Stand-in for the macOS CoreText framework: fonts, string attributes and lines. Metrics are simple estimates from the point size; nothing draws.
using System;
using CoreGraphics;
using Foundation;

namespace CoreText
{
    public class CTFont
    {
        public CTFont(string name, nfloat size)
        {
            FontName = name;
            Size = size;
        }

        public string FontName { get; }

        public nfloat Size { get; }

        public nfloat AscentMetric => Size * 0.8f;

        public nfloat DescentMetric => Size * 0.2f;

        public nfloat CapHeightMetric => Size * 0.7f;

        public nfloat XHeightMetric => Size * 0.5f;

        public CGRect BoundingBox => new CGRect(0, -DescentMetric, Size, Size * 1.2f);
    }

    public class CTStringAttributes
    {
        public CTFont Font { get; set; }

        public CGColor ForegroundColor { get; set; }
    }

    public class CTLine : IDisposable
    {
        public CTLine(NSAttributedString value)
        {
        }

        public void Draw(CGContext context)
        {
        }

        public void Dispose()
        {
        }
    }
}
