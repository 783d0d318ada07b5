using System;
using System.Runtime.InteropServices;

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
    }
}
