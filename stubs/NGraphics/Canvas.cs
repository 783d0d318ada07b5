// Stand-in for NGraphics (a renderer, not served): platforms make image canvases of a size, drawn on through their
// CoreGraphics context (the Apple stand-in's: nothing is drawn), so their image is a blank (transparent) PNG of the
// canvas's pixel size.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using CoreGraphics;

namespace NGraphics
{
    public struct Size
    {
        public double Width;
        public double Height;

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }
    }

    // Named by the program's drawing code (a using alias); nothing reads its parts.
    public struct Color
    {
    }

    public interface ICanvas
    {
    }

    public interface IImage
    {
        void SaveAsPng(Stream stream);
    }

    public interface IImageCanvas : ICanvas
    {
        IImage GetImage();
    }

    public interface IPlatform
    {
        IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true);
    }

    public static class Platforms
    {
        public static IPlatform Current { get; private set; } = new ApplePlatform();

        public static void SetPlatform<T>() where T : IPlatform, new()
        {
            Current = new T();
        }
    }

    public class ApplePlatform : IPlatform
    {
        public IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true)
        {
            return new ImageCanvas(size, scale);
        }
    }

    public class CGContextCanvas : ICanvas
    {
        public CGContext Context { get; }

        public CGContextCanvas(CGContext context)
        {
            Context = context;
        }
    }

    public static class CanvasEx
    {
        public static void Scale(this ICanvas canvas, double scale)
        {
        }
    }

    class ImageCanvas : CGContextCanvas, IImageCanvas, IImage
    {
        readonly int _width;
        readonly int _height;

        public ImageCanvas(Size size, double scale) : base(new CGContext())
        {
            _width = Math.Max(1, (int)Math.Ceiling(size.Width * scale));
            _height = Math.Max(1, (int)Math.Ceiling(size.Height * scale));
        }

        public IImage GetImage()
        {
            return this;
        }

        public void SaveAsPng(Stream stream)
        {
            var header = new MemoryStream();
            WriteInt(header, _width);
            WriteInt(header, _height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5); // 8 bits, RGBA, no interlace
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + _width * 4]; // filter byte, then transparent pixels
                for (int y = 0; y < _height; y++)
                    zlib.Write(row, 0, row.Length);
            }
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(stream, "IHDR", header.ToArray());
            WriteChunk(stream, "IDAT", pixels.ToArray());
            WriteChunk(stream, "IEND", Array.Empty<byte>());
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var typed = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typed, 0);
            data.CopyTo(typed, 4);
            WriteInt(stream, data.Length);
            stream.Write(typed, 0, typed.Length);
            WriteInt(stream, (int)Crc32(typed));
        }

        static void WriteInt(Stream stream, int value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }

        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
