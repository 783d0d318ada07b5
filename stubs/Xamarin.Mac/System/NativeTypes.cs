// Stand-in for Xamarin.Mac's native-size number types (macOS host): nint and nfloat as 64-bit values, NMath over nfloat.
using System.Globalization;

namespace System
{
    public readonly struct nint : IComparable<nint>, IEquatable<nint>
    {
        readonly long v;

        public nint(long value)
        {
            v = value;
        }

        public static implicit operator nint(int value) => new nint(value);
        public static implicit operator nint(long value) => new nint(value);
        public static implicit operator nint(IntPtr value) => new nint((long)value);
        public static implicit operator long(nint value) => value.v;
        public static implicit operator double(nint value) => value.v;
        public static implicit operator IntPtr(nint value) => new IntPtr(value.v);
        public static explicit operator int(nint value) => (int)value.v;
        public static explicit operator float(nint value) => value.v;
        public static explicit operator uint(nint value) => (uint)value.v;

        public static nint operator +(nint a, nint b) => new nint(a.v + b.v);
        public static nint operator -(nint a, nint b) => new nint(a.v - b.v);
        public static nint operator *(nint a, nint b) => new nint(a.v * b.v);
        public static nint operator /(nint a, nint b) => new nint(a.v / b.v);
        public static nint operator %(nint a, nint b) => new nint(a.v % b.v);
        public static nint operator -(nint a) => new nint(-a.v);
        public static nint operator ++(nint a) => new nint(a.v + 1);
        public static nint operator --(nint a) => new nint(a.v - 1);
        public static bool operator ==(nint a, nint b) => a.v == b.v;
        public static bool operator !=(nint a, nint b) => a.v != b.v;
        public static bool operator <(nint a, nint b) => a.v < b.v;
        public static bool operator >(nint a, nint b) => a.v > b.v;
        public static bool operator <=(nint a, nint b) => a.v <= b.v;
        public static bool operator >=(nint a, nint b) => a.v >= b.v;

        public int CompareTo(nint other) => v.CompareTo(other.v);
        public bool Equals(nint other) => v == other.v;
        public override bool Equals(object obj) => obj is nint other && v == other.v;
        public override int GetHashCode() => v.GetHashCode();
        public override string ToString() => v.ToString(CultureInfo.CurrentCulture);
    }

    public readonly struct nfloat : IComparable<nfloat>, IEquatable<nfloat>
    {
        readonly double v;

        public nfloat(double value)
        {
            v = value;
        }

        public static readonly nfloat MaxValue = new nfloat(double.MaxValue);

        public static bool IsNaN(nfloat value) => double.IsNaN(value.v);

        public static implicit operator nfloat(float value) => new nfloat(value);
        public static implicit operator nfloat(int value) => new nfloat(value);
        public static implicit operator nfloat(long value) => new nfloat(value);
        public static implicit operator nfloat(nint value) => new nfloat((long)value);
        public static explicit operator nfloat(double value) => new nfloat(value);
        public static implicit operator double(nfloat value) => value.v;
        public static explicit operator float(nfloat value) => (float)value.v;
        public static explicit operator int(nfloat value) => (int)value.v;
        public static explicit operator long(nfloat value) => (long)value.v;
        public static explicit operator nint(nfloat value) => new nint((long)value.v);

        public static nfloat operator +(nfloat a, nfloat b) => new nfloat(a.v + b.v);
        public static nfloat operator -(nfloat a, nfloat b) => new nfloat(a.v - b.v);
        public static nfloat operator *(nfloat a, nfloat b) => new nfloat(a.v * b.v);
        public static nfloat operator /(nfloat a, nfloat b) => new nfloat(a.v / b.v);
        public static nfloat operator %(nfloat a, nfloat b) => new nfloat(a.v % b.v);
        public static nfloat operator -(nfloat a) => new nfloat(-a.v);
        public static bool operator ==(nfloat a, nfloat b) => a.v == b.v;
        public static bool operator !=(nfloat a, nfloat b) => a.v != b.v;
        public static bool operator <(nfloat a, nfloat b) => a.v < b.v;
        public static bool operator >(nfloat a, nfloat b) => a.v > b.v;
        public static bool operator <=(nfloat a, nfloat b) => a.v <= b.v;
        public static bool operator >=(nfloat a, nfloat b) => a.v >= b.v;

        public int CompareTo(nfloat other) => v.CompareTo(other.v);
        public bool Equals(nfloat other) => v.Equals(other.v);
        public override bool Equals(object obj) => obj is nfloat other && v.Equals(other.v);
        public override int GetHashCode() => v.GetHashCode();
        public override string ToString() => v.ToString(CultureInfo.CurrentCulture);
    }

    public static class NMath
    {
        public static nfloat Abs(nfloat value) => (nfloat)Math.Abs((double)value);
        public static nfloat Min(nfloat a, nfloat b) => a < b ? a : b;
        public static nfloat Floor(nfloat value) => (nfloat)Math.Floor((double)value);
        public static nfloat Round(nfloat value) => (nfloat)Math.Round((double)value);
    }
}
