// Stand-in for the macOS Foundation framework: strings and attributed strings over System.String and System.Text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CoreGraphics;

namespace Foundation
{
    public class NSString : NSObject
    {
        readonly string value;

        public NSString() : this(string.Empty)
        {
        }

        public NSString(string value)
        {
            this.value = value ?? string.Empty;
        }

        public nint Length => value.Length;

        public static implicit operator string(NSString value) => value?.value;

        public static explicit operator NSString(string value) => value == null ? null : new NSString(value);

        public static NSString FromData(NSData data, NSStringEncoding encoding) => data == null ? null : new NSString(data.ToString(encoding));

        public static string FromHandle(IntPtr handle) => null;

        public NSString ResolveSymlinksInPath()
        {
            var target = new System.IO.FileInfo(value).ResolveLinkTarget(true);
            return new NSString(target?.FullName ?? value);
        }

        public override bool Equals(object obj) => obj is NSString other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value;
    }

    public static class NSUrlUtilities_NSString
    {
        public static NSString CreateStringByAddingPercentEscapes(NSString value, NSStringEncoding encoding) =>
            new NSString(string.Join("/", ((string)value).Split('/').Select(Uri.EscapeDataString)));
    }

    public struct NSRange
    {
        public NSRange(nint location, nint length)
        {
            Location = location;
            Length = length;
        }

        public nint Location { get; set; }

        public nint Length { get; set; }
    }

    public class NSAttributedString : NSObject
    {
        protected readonly StringBuilder text;

        public NSAttributedString(string value)
        {
            text = new StringBuilder(value ?? string.Empty);
        }

        public NSAttributedString(string value, NSObject attributes) : this(value)
        {
            Attributes = attributes;
        }

        public NSAttributedString(string value, CoreText.CTStringAttributes attributes) : this(value)
        {
            FontSize = attributes?.Font?.Size ?? 12;
        }

        public NSObject Attributes { get; }

        internal nfloat FontSize { get; set; } = 12;

        public string Value => text.ToString();

        public nint Length => text.Length;

        public CGSize Size => new CGSize(text.Length * FontSize * 0.55f, FontSize * 1.2f);

        public override string ToString() => Value;
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString(NSAttributedString value) : base(value?.Value)
        {
        }

        public NSMutableAttributedString(string value) : base(value)
        {
        }

        public NSMutableAttributedString(string value, NSObject attributes) : base(value, attributes)
        {
        }

        public NSMutableAttributedString(string value, CoreText.CTStringAttributes attributes) : base(value, attributes)
        {
        }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
        }

        public void SetString(NSAttributedString value)
        {
            text.Clear().Append(value?.Value);
        }

        public void Append(NSAttributedString attrString)
        {
            text.Append(attrString?.Value);
        }
    }
}
