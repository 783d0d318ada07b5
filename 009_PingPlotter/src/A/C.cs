using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace A
{
    public static class C
    {
        /// <summary>
        /// The UTF-8 text a native pointer points at: its first length bytes, or up to its terminating zero when length is -1.
        /// </summary>
        public static string A(IntPtr text, int length)
        {
            return length < 0 ? Marshal.PtrToStringUTF8(text) : Marshal.PtrToStringUTF8(text, length);
        }

        /// <summary>
        /// The checksum of a text: the SHA-256 of its UTF-8 bytes, in hexadecimal.
        /// </summary>
        public static string a(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
}
