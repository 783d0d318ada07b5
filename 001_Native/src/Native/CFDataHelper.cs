/*
 * Copies the contents of a CFData object into a new managed byte array.
 */
using System;
using System.Runtime.InteropServices;
using CoreGraphics;

namespace Native {

	public static class CFDataHelper {

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		extern static nint CFDataGetLength (IntPtr data);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		extern static IntPtr CFDataGetBytePtr (IntPtr data);

		public static byte[] ToBytes (IntPtr handle)
		{
			// The length is read first, so a zero-length CFData gives an empty array. The handle
			// is neither retained nor released here.
			var buffer = new byte [(int)CFDataGetLength (handle)];
			Marshal.Copy (CFDataGetBytePtr (handle), buffer, 0, buffer.Length);
			return buffer;
		}
	}
}
