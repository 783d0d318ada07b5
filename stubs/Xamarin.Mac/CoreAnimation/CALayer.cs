// Stand-in for the macOS CoreAnimation framework: view layers. Nothing is composited.
using System;
using CoreGraphics;

namespace CoreAnimation
{
    public class CALayer
    {
        public CGColor BackgroundColor { get; set; }

        public CGColor BorderColor { get; set; }

        public nfloat BorderWidth { get; set; }

        public void RenderInContext(CGContext context)
        {
        }
    }
}
