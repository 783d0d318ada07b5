/*
 * Wraps a CoreFoundation CFArray pointer so it can be read from managed code and released exactly
 * once. The constructors balance the reference count according to ownership, and Dispose or the
 * finalizer gives it back through Release. Count and GetValue read the array directly on each
 * call.
 */
using System;
using System.Runtime.InteropServices;

using CoreFoundation;
using ObjCRuntime;

using Resources;

namespace Native {
	public class ArrayHandle : INativeObject, IDisposable {
		internal IntPtr handle;
		
		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint="CFArrayGetTypeID")]
		public extern static nint CFArrayGetTypeID ();

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		extern static IntPtr CFArrayCreate (IntPtr allocator, IntPtr values, nint numValues, IntPtr callbacks);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		internal extern static IntPtr CFArrayGetValueAtIndex (IntPtr theArray, nint idx);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		extern static nint CFArrayGetCount (IntPtr theArray);

		internal ArrayHandle (IntPtr handle) : this (handle, false)
		{
		}

		/// <summary>
		/// With owns false the caller keeps its own reference, so the constructor adds one with
		/// CFRetain; with owns true it adopts a reference the caller already holds. Either way
		/// Release drops exactly one. A zero pointer is rejected here.
		/// </summary>
		internal ArrayHandle (IntPtr handle, bool owns)
		{
			if (handle == IntPtr.Zero)
				throw new ArgumentNullException (StringTable.GetText0 ());

			this.handle = handle;
			if (!owns)
				CoreFoundationNative.CFRetain (handle);
		}

		public IntPtr Handle {
			get {
				return handle;
			}
		}

		~ArrayHandle ()
		{
			Release (false);
		}

		public void Dispose ()
		{
			Release (true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Zeroing the handle after CFRelease makes a second Dispose, or the finalizer after
		/// Dispose, do nothing.
		/// </summary>
		protected virtual void Release (bool disposing)
		{
			if (handle != IntPtr.Zero){
				CoreFoundationNative.CFRelease (handle);
				handle = IntPtr.Zero;
			}
		}

		//
		// CFArray support
		//
		public IntPtr GetValue (nint idx)
		{
			// The pointer comes back without an added retain, so it stays valid only while this
			// array is alive.
			return CFArrayGetValueAtIndex (handle, idx);
		}

		public static nint GetCount (IntPtr handle)
		{
			return CFArrayGetCount (handle);
		}

		public nint Count {
			get { return CFArrayGetCount (handle); }
		}
	}
}
