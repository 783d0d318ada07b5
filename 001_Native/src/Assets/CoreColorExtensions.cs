/*
 * Builds a CGColor from a Color2 by passing its red, green, blue and alpha fractions straight
 * through.
 */
using System;
using CoreGraphics;

namespace Assets
{
    public static class CoreColorExtensions
    {
        public static CGColor ToCGColor(this Caching.Color2 color)
        {
            return new CGColor((nfloat) color.RedFraction(), (nfloat) color.GreenFraction(), (nfloat) color.BlueFraction(), (nfloat) color.AlphaFraction());
        }
    }
}
