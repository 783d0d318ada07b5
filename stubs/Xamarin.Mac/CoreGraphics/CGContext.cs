// Stand-in for the macOS CoreGraphics framework: contexts, paths, colours and images. Nothing draws: a context keeps only its state.
using System;
using System.Collections.Generic;

namespace CoreGraphics
{
    public class CGContext : IDisposable
    {
        readonly Stack<CGAffineTransform> saved = new Stack<CGAffineTransform>();

        public CGAffineTransform TextMatrix { get; set; } = CGAffineTransform.MakeIdentity();

        public CGAffineTransform Transform { get; private set; } = CGAffineTransform.MakeIdentity();

        public CGColor FillColor { get; private set; }

        public CGColor StrokeColor { get; private set; }

        public nfloat LineWidth { get; private set; } = 1;

        public void SaveState() => saved.Push(Transform);

        public void RestoreState()
        {
            if (saved.Count > 0)
                Transform = saved.Pop();
        }

        public void ScaleCTM(nfloat sx, nfloat sy)
        {
            var t = Transform;
            Transform = new CGAffineTransform(t.xx * sx, t.yx * sx, t.xy * sy, t.yy * sy, t.x0, t.y0);
        }

        public void TranslateCTM(nfloat tx, nfloat ty)
        {
            var t = Transform;
            Transform = new CGAffineTransform(t.xx, t.yx, t.xy, t.yy, t.x0 + tx * t.xx + ty * t.xy, t.y0 + tx * t.yx + ty * t.yy);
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

        public void SetFillColor(CGColor color) => FillColor = color;

        public void SetStrokeColor(CGColor color) => StrokeColor = color;

        public void SetLineWidth(nfloat width) => LineWidth = width;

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

        public nfloat Alpha => Components[3];
    }

    public class CGColorSpace
    {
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
