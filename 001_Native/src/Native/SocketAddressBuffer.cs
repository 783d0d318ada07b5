/*
 * Holds one socket address both as a managed byte array and as a CFData. It can be built from
 * bytes, which are copied into a new CFData, or from an existing CFData handle, which is retained
 * and read into the array.
 */
using System;
using CoreFoundation;

namespace Native {
	class SocketAddressBuffer : IDisposable {

		byte [] buffer;
		DataHandle data;
		public unsafe SocketAddressBuffer (byte[] bytes)
		{
			buffer = bytes;
			// The array is pinned only for the CFDataCreate call, which copies the bytes. The
			// CFData does not point into managed memory afterwards.
			fixed (byte *p = bytes)
				data = DataHandle.FromData ((IntPtr)p, bytes.Length);
		}

		public SocketAddressBuffer (IntPtr handle)
		{
			// The handle belongs to the caller, so DataHandle retains it, and the bytes are copied
			// out at once for use by Data and the indexer.
			data = new DataHandle (handle, false);
			buffer = data.ToArray ();
		}

		~SocketAddressBuffer()
		{
			Release (false);
		}
				
		public void Dispose ()
		{
			Release (true);
			GC.SuppressFinalize(this);
		}

		public IntPtr Pointer {
			get {
				return data.Handle;
			}
		}

		public byte [] Data {
			get {
				return buffer;
			}
		}

		public byte this [int index] {
			get {
				return buffer [index];
			}
		}

		protected virtual void Release (bool disposing)
		{
			if (data != null){
				data.Dispose ();
				data = null;
			}
		}
	}
}
