/*
 * Wraps a CFData pointer and releases exactly one reference to it when disposed or finalized. The
 * constructors take ownership or add a retain, and the static FromData and Copy build new CFData
 * objects that this wrapper owns. The contents can be read as a pointer, a length, or a managed
 * copy.
 */
using System;
using System.Runtime.InteropServices;
using ObjCRuntime;

namespace Native {
	class DataHandle : INativeObject, IDisposable {

		internal IntPtr nativeHandle;
		
		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint="CFDataGetTypeID")]
		public extern static nint CFDataGetTypeID ();
		
		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		extern static IntPtr CFDataCreateWithBytesNoCopy (IntPtr allocator, IntPtr bytes, nint length, IntPtr bytesDeallocator);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		extern static nint CFDataGetLength (IntPtr data);
		
		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		extern static IntPtr CFDataGetBytePtr (IntPtr data);
		
		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		extern static IntPtr CFDataCreate (IntPtr allocator, IntPtr bytes, nint length);
		
		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		extern static IntPtr CFDataCreateCopy (IntPtr allocator, IntPtr handle);

		public DataHandle (IntPtr handle) : this (handle, false)
		{
		}
		
		/// <summary>
		/// With owns false a CFRetain is added, so the caller's own reference is untouched. With
		/// owns true the wrapper takes over a reference, as FromData and Copy do with the result of
		/// a Create call.
		/// </summary>
		public DataHandle (IntPtr handle, bool owns)
		{
			if (!owns)
				CoreFoundationNative.CFRetain (handle);
			
			this.nativeHandle = handle;
		}
		
		~DataHandle ()
		{
			Release (false);
		}
		
		public void Dispose ()
		{
			Release (true);
			GC.SuppressFinalize (this);
		}

		public IntPtr Handle {
			get {
				return nativeHandle;
			}
		}
		
		/// <summary>
		/// Zeroing the field stops a repeated Release from freeing the object twice.
		/// </summary>
		protected virtual void Release (bool disposing)
		{
			if (nativeHandle != IntPtr.Zero){
				CoreFoundationNative.CFRelease (nativeHandle);
				nativeHandle = IntPtr.Zero;
			}
		}

		public nint Size {
			get {
				return CFDataGetLength (nativeHandle);
			}
		}
	
		/// <summary>
		/// Size is read before the copy, so a CFData of length 0 gives an empty array.
		/// </summary>
		public byte [] ToArray ()
		{
			byte [] value = new byte [(int)Size];
			Marshal.Copy (CFDataGetBytePtr (nativeHandle), value, 0, value.Length);
			return value;
		}

		/// <summary>
		/// This points into the CFData's own storage and is valid only until Release runs.
		/// </summary>
		public IntPtr BytePointer {
			get {
				return CFDataGetBytePtr (nativeHandle);
			}
		}

		/// <summary>
		/// CFDataCreate copies the bytes, so the source memory can be freed or unpinned as soon as
		/// this call returns.
		/// </summary>
		public static DataHandle FromData (IntPtr bytes, nint length)
		{
			return new DataHandle (CFDataCreate (IntPtr.Zero, bytes, length), true);
		}
		
		public DataHandle Copy ()
		{
			return new DataHandle (CFDataCreateCopy (IntPtr.Zero, nativeHandle), true);
		}
	}
}
