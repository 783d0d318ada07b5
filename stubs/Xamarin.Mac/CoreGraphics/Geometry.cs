// Stand-in for the macOS CoreGraphics framework: points, sizes, rectangles and transforms.
using System;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public static readonly CGPoint Empty = new CGPoint(0, 0);

        public CGPoint(nfloat x, nfloat y)
        {
            X = x;
            Y = y;
        }

        public CGPoint(double x, double y) : this((nfloat)x, (nfloat)y)
        {
        }

        public nfloat X { get; set; }

        public nfloat Y { get; set; }

        public static bool operator ==(CGPoint a, CGPoint b) => a.X == b.X && a.Y == b.Y;

        public static bool operator !=(CGPoint a, CGPoint b) => !(a == b);

        public override bool Equals(object obj) => obj is CGPoint other && this == other;

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public override string ToString() => "{X=" + X + ", Y=" + Y + "}";
    }

    public struct CGSize
    {
        public static readonly CGSize Empty = new CGSize(0, 0);

        public CGSize(nfloat width, nfloat height)
        {
            Width = width;
            Height = height;
        }

        public CGSize(double width, double height) : this((nfloat)width, (nfloat)height)
        {
        }

        public nfloat Width { get; set; }

        public nfloat Height { get; set; }

        public override string ToString() => "{Width=" + Width + ", Height=" + Height + "}";
    }

    public struct CGRect
    {
        public static readonly CGRect Empty = new CGRect(0, 0, 0, 0);

        public static readonly CGRect Null = new CGRect(float.PositiveInfinity, float.PositiveInfinity, 0, 0);

        public CGRect(nfloat x, nfloat y, nfloat width, nfloat height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public CGRect(double x, double y, double width, double height) : this((nfloat)x, (nfloat)y, (nfloat)width, (nfloat)height)
        {
        }

        public CGRect(CGPoint location, CGSize size) : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public nfloat X { get; set; }

        public nfloat Y { get; set; }

        public nfloat Width { get; set; }

        public nfloat Height { get; set; }

        public nfloat Left => X;

        public nfloat Right => X + Width;

        public nfloat Top => Y;

        public nfloat Bottom => Y + Height;

        public CGPoint Location
        {
            get => new CGPoint(X, Y);
            set { X = value.X; Y = value.Y; }
        }

        public CGSize Size
        {
            get => new CGSize(Width, Height);
            set { Width = value.Width; Height = value.Height; }
        }

        public nfloat GetMidX() => X + Width / 2;

        public nfloat GetMidY() => Y + Height / 2;

        public bool Contains(CGPoint point) => point.X >= X && point.X < Right && point.Y >= Y && point.Y < Bottom;

        public CGRect Inset(nfloat dx, nfloat dy) => new CGRect(X + dx, Y + dy, Width - 2 * dx, Height - 2 * dy);

        public void Inflate(nfloat dx, nfloat dy)
        {
            this = Inset(-dx, -dy);
        }

        public static bool operator ==(CGRect a, CGRect b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;

        public static bool operator !=(CGRect a, CGRect b) => !(a == b);

        public override bool Equals(object obj) => obj is CGRect other && this == other;

        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

        public override string ToString() => "{X=" + X + ", Y=" + Y + ", Width=" + Width + ", Height=" + Height + "}";
    }

    public struct CGAffineTransform
    {
        public nfloat xx, yx, xy, yy, x0, y0;

        public CGAffineTransform(nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
        {
            this.xx = xx;
            this.yx = yx;
            this.xy = xy;
            this.yy = yy;
            this.x0 = x0;
            this.y0 = y0;
        }

        public static CGAffineTransform MakeIdentity() => new CGAffineTransform(1, 0, 0, 1, 0, 0);
    }
}
