using System;
using CoreGraphics;

namespace Assets
{
    public static class CoreColorExtensions
    {
        public static CGColor ToCGColor(this c.ColorValue color)
        {
            return new CGColor((nfloat) color.f(), (nfloat) color.G(), (nfloat) color.g(), (nfloat) color.H());
        }
    }
}
