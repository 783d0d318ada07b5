// Stand-in for the macOS Foundation framework: byte buffers over byte arrays.
using System;
using System.IO;

namespace Foundation
{
    public class NSData : NSObject
    {
        readonly byte[] bytes;

        NSData(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public static NSData FromArray(byte[] buffer) => new NSData((byte[])buffer.Clone());

        public static NSData FromStream(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new NSData(copy.ToArray());
            }
        }

        public static NSData FromUrl(NSUrl url) => File.Exists(url.Path) ? new NSData(File.ReadAllBytes(url.Path)) : null;

        public nuint Length => (nuint)bytes.Length;

        public bool Save(string file, bool auxiliaryFile)
        {
            File.WriteAllBytes(file, bytes);
            return true;
        }

        public byte[] ToArray() => (byte[])bytes.Clone();

        public NSString ToString(NSStringEncoding encoding) => new NSString(GetEncoding(encoding).GetString(bytes));

        public override string ToString() => ToString(NSStringEncoding.UTF8);

        static System.Text.Encoding GetEncoding(NSStringEncoding encoding)
        {
            switch (encoding)
            {
                case NSStringEncoding.ASCIIStringEncoding: return System.Text.Encoding.ASCII;
                case NSStringEncoding.Unicode: return System.Text.Encoding.Unicode;
                default: return System.Text.Encoding.UTF8;
            }
        }
    }
}
