// Stand-in for the macOS AppKit framework: colours, fonts, images, text attributes and drawing contexts. Nothing draws; values set are kept.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSColor : NSObject
    {
        NSColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            CGColor = new CGColor(red, green, blue, alpha);
        }

        public CGColor CGColor { get; }

        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);

        public static NSColor FromRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);

        public static NSColor FromRgb(int red, int green, int blue) => new NSColor(red / 255f, green / 255f, blue / 255f, 1);

        public static NSColor FromCGColor(CGColor color) => new NSColor(color.Components[0], color.Components[1], color.Components[2], color.Components[3]);

        public static NSColor FromHsba(nfloat hue, nfloat saturation, nfloat brightness, nfloat alpha)
        {
            double h = (double)hue * 6 % 6, s = saturation, v = brightness;
            var f = h - Math.Floor(h);
            double p = v * (1 - s), q = v * (1 - s * f), t = v * (1 - s * (1 - f));
            switch ((int)h)
            {
                case 0: return new NSColor((nfloat)v, (nfloat)t, (nfloat)p, alpha);
                case 1: return new NSColor((nfloat)q, (nfloat)v, (nfloat)p, alpha);
                case 2: return new NSColor((nfloat)p, (nfloat)v, (nfloat)t, alpha);
                case 3: return new NSColor((nfloat)p, (nfloat)q, (nfloat)v, alpha);
                case 4: return new NSColor((nfloat)t, (nfloat)p, (nfloat)v, alpha);
                default: return new NSColor((nfloat)v, (nfloat)p, (nfloat)q, alpha);
            }
        }

        public NSColor ColorWithAlphaComponent(nfloat alpha) => new NSColor(CGColor.Components[0], CGColor.Components[1], CGColor.Components[2], alpha);

        public void SetFill()
        {
        }

        public static NSColor Clear => FromRgba(0, 0, 0, 0);
        public static NSColor Black => FromRgb(0, 0, 0);
        public static NSColor White => FromRgb(1, 1, 1);
        public static NSColor Red => FromRgb(1, 0, 0);
        public static NSColor Blue => FromRgb(0, 0, 1);
        public static NSColor Gray => FromRgb(0.5f, 0.5f, 0.5f);
        public static NSColor LightGray => FromRgb(2 / 3f, 2 / 3f, 2 / 3f);
        public static NSColor Text => Black;
        public static NSColor ControlText => Black;
        public static NSColor TextBackground => White;
        public static NSColor ControlBackground => White;
        public static NSColor WindowBackground => FromRgb(0.93f, 0.93f, 0.93f);
        public static NSColor SelectedText => Black;
        public static NSColor SelectedControl => FromRgb(0.7f, 0.84f, 1f);
        public static NSColor SecondarySelectedControl => FromRgb(0.86f, 0.86f, 0.86f);
        public static NSColor AlternateSelectedControl => FromRgb(0.02f, 0.39f, 0.86f);
        public static NSColor AlternateSelectedControlText => White;
        public static NSColor SelectedMenuItem => AlternateSelectedControl;
        public static NSColor SelectedMenuItemText => White;
        public static NSColor ControlAccentColor => AlternateSelectedControl;
    }

    public class NSColorSpace : NSObject
    {
        public static readonly NSString DeviceRGB = new NSString("NSDeviceRGBColorSpace");
    }

    public static class NSFontWeight
    {
        public static nfloat UltraLight => -0.8f;
        public static nfloat Regular => 0;
    }

    public class NSFont : NSObject
    {
        NSFont(string fontName, nfloat size)
        {
            FontName = fontName;
            PointSize = size;
        }

        public static nfloat SystemFontSize => 13;

        public string FontName { get; }

        public nfloat PointSize { get; }

        public NSFontDescriptor FontDescriptor => new NSFontDescriptor(FontName);

        static nfloat SizeOrDefault(nfloat size) => size > 0 ? size : SystemFontSize;

        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont", SizeOrDefault(fontSize));

        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFontBold", SizeOrDefault(fontSize));

        public static NSFont MenuBarFontOfSize(nfloat fontSize) => new NSFont(".AppleMenuBarFont", SizeOrDefault(fontSize));

        public static NSFont MonospacedDigitSystemFontOfSize(nfloat fontSize, nfloat weight) => new NSFont(".AppleSystemUIFontMonospacedNumbers", SizeOrDefault(fontSize));

        public static NSFont FromFontName(string fontName, nfloat fontSize) => new NSFont(fontName, SizeOrDefault(fontSize));

        public static NSFont FromDescription(NSFontDescriptor fontDescriptor, nfloat fontSize) => new NSFont(fontDescriptor.FontName, SizeOrDefault(fontSize));
    }

    public class NSFontDescriptor : NSObject
    {
        internal NSFontDescriptor(string fontName)
        {
            FontName = fontName;
        }

        internal string FontName { get; }

        public NSFontDescriptor FontDescriptorWithSymbolicTraits(NSFontSymbolicTraits symbolicTraits) => this;

        public NSFontDescriptor FontDescriptorByAddingAttributes(NSDictionary attributes) => this;
    }

    public class NSImage : NSObject, INSPasteboardWriting
    {
        public NSImage(NSData data)
        {
        }

        public NSImage(string fileName)
        {
        }

        public static NSImage ImageNamed(string name) => new NSImage(name);

        public CGSize Size { get; set; }

        public CGImage AsCGImage(ref CGRect proposedDestRect, NSGraphicsContext referenceContext, NSDictionary hints) => new CGImage();
    }

    public class NSImageRep : NSObject
    {
    }

    public class NSBitmapImageRep : NSImageRep
    {
        static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        public NSBitmapImageRep(NSImage image)
        {
        }

        public NSBitmapImageRep(CGImage cgImage)
        {
        }

        public NSBitmapImageRep(IntPtr planes, nint width, nint height, nint bps, nint spp, bool alpha, bool isPlanar, string colorSpaceName, NSBitmapFormat bitmapFormat, nint rBytes, nint pBits)
        {
        }

        public NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType, NSDictionary properties) => NSData.FromArray(BlankPng);
    }

    public class NSGraphicsContext : NSObject
    {
        static NSGraphicsContext current;

        public static NSGraphicsContext CurrentContext
        {
            get => current ?? new NSGraphicsContext();
            set => current = value;
        }

        public static NSGraphicsContext FromBitmap(NSBitmapImageRep bitmapRep) => new NSGraphicsContext();

        public CGContext GraphicsPort { get; } = new CGContext();

        public static void GlobalSaveGraphicsState()
        {
        }

        public static void GlobalRestoreGraphicsState()
        {
        }
    }

    public class NSBezierPath : NSObject
    {
        public static NSBezierPath FromRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius) => new NSBezierPath();

        public void Fill()
        {
        }
    }

    public class NSParagraphStyle : NSObject
    {
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
        public NSTextAlignment Alignment { get; set; }

        public NSLineBreakMode LineBreakMode { get; set; }

        public nfloat MinimumLineHeight { get; set; }

        public nfloat MaximumLineHeight { get; set; }

        public nfloat LineHeightMultiple { get; set; }

        public float TighteningFactorForTruncation { get; set; }
    }

    public class NSStringAttributes : NSObject
    {
        public NSFont Font { get; set; }

        public NSColor ForegroundColor { get; set; }

        public NSParagraphStyle ParagraphStyle { get; set; }
    }

    public static class NSStringAttributeKey
    {
        public static readonly NSString Font = new NSString("NSFont");
        public static readonly NSString ForegroundColor = new NSString("NSColor");
        public static readonly NSString ParagraphStyle = new NSString("NSParagraphStyle");
        public static readonly NSString UnderlineStyle = new NSString("NSUnderline");
    }

    public static class NSStringDrawing_NSAttributedString
    {
        public static void DrawInRect(this NSAttributedString This, CGRect rect)
        {
        }

        public static void DrawString(this NSAttributedString This, CGRect rect)
        {
        }

        public static CGSize GetSize(this NSAttributedString This) => This.Size;
    }

    public static class NSMutableAttributedStringAppKitAddons
    {
        public static void ApplyFontTraits(this NSMutableAttributedString This, NSFontTraitMask traitMask, NSRange range)
        {
        }
    }
}
