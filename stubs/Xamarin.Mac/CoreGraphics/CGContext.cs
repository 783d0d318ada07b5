// Stand-in for the macOS CoreGraphics framework: contexts, paths, colours and images. Nothing draws.
using System;

namespace CoreGraphics
{
    public class CGContext : IDisposable
    {
        public CGAffineTransform TextMatrix { get; set; } = CGAffineTransform.MakeIdentity();

        public void SaveState()
        {
        }

        public void RestoreState()
        {
        }

        public void ScaleCTM(nfloat sx, nfloat sy)
        {
        }

        public void TranslateCTM(nfloat tx, nfloat ty)
        {
        }

        public CGInterpolationQuality InterpolationQuality { get; set; }

        public void RotateCTM(nfloat angle)
        {
        }

        public void AddLines(CGPoint[] points)
        {
        }

        public void FillPath()
        {
        }

        public void DrawImage(CGRect rect, CGImage image)
        {
        }

        public void ConcatCTM(CGAffineTransform transform)
        {
        }

        public void SetFillColor(CGColor color)
        {
        }

        public void SetStrokeColor(CGColor color)
        {
        }

        public void SetLineWidth(nfloat width)
        {
        }

        public void SetLineDash(nfloat phase, nfloat[] lengths)
        {
        }

        public void SetShouldAntialias(bool shouldAntialias)
        {
        }

        public void SetAllowsAntialiasing(bool allowsAntialiasing)
        {
        }

        public void SetAllowsFontSmoothing(bool allows)
        {
        }

        public void SetShouldSmoothFonts(bool shouldSmoothFonts)
        {
        }

        public void MoveTo(nfloat x, nfloat y)
        {
        }

        public void AddLineToPoint(nfloat x, nfloat y)
        {
        }

        public void AddPath(CGPath path)
        {
        }

        public void AddRect(CGRect rect)
        {
        }

        public void AddEllipseInRect(CGRect rect)
        {
        }

        public void FillRect(CGRect rect)
        {
        }

        public void StrokeRectWithWidth(CGRect rect, nfloat width)
        {
        }

        public void StrokeEllipseInRect(CGRect rect)
        {
        }

        public void StrokePath()
        {
        }

        public void DrawPath(CGPathDrawingMode mode)
        {
        }

        public void ClipToRect(CGRect rect)
        {
        }

        public void EOClip()
        {
        }

        public void Dispose()
        {
        }
    }

    public class CGPath
    {
        public void MoveToPoint(nfloat x, nfloat y)
        {
        }

        public void MoveToPoint(CGPoint point)
        {
        }

        public void AddLineToPoint(nfloat x, nfloat y)
        {
        }

        public void AddLineToPoint(CGPoint point)
        {
        }
    }

    public class CGColor
    {
        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            Components = new[] { red, green, blue, alpha };
        }

        public CGColor(nfloat red, nfloat green, nfloat blue) : this(red, green, blue, 1)
        {
        }

        public nfloat[] Components { get; }

    }

    public class CGImage
    {
        public static CGImage ScreenImage(int windowNumber, CGRect bounds) => null;
    }

    public enum CGPathDrawingMode
    {
        Fill = 0,
        EOFill = 1,
        Stroke = 2,
        FillStroke = 3,
        EOFillStroke = 4
    }

    public enum CGInterpolationQuality
    {
        Default = 0,
        None = 1,
        Low = 2,
        High = 3,
        Medium = 4
    }
}
