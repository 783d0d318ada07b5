/*
 * Wraps a CFNetwork CFHost created from a host name or an IP address, and resolves it into
 * addresses or names. Each lookup starts resolution on the stored handle, checks the error struct
 * and then the return flag, reads the CFArray result through ArrayHandle, and cancels resolution
 * in a finally block. The handle is released once, through Dispose or the finalizer.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

using CoreFoundation;
using ObjCRuntime;

using a;

using Resources;

namespace Native {
	public class HostResolver : INativeObject, IDisposable {
		IntPtr handle;

		[DllImport ("/System/Library/Frameworks/CFNetwork.framework/CFNetwork")]
		private static extern IntPtr CFHostCreateWithName (IntPtr allocator, IntPtr hostname);

		[DllImport ("/System/Library/Frameworks/CFNetwork.framework/CFNetwork")]
		private static extern IntPtr CFHostCreateWithAddress (IntPtr allocator, IntPtr addr);

		[DllImport ("/System/Library/Frameworks/CFNetwork.framework/CFNetwork")]
		private static extern bool CFHostStartInfoResolution (IntPtr theHost, HostInfoType info, ref HostError error);

		[DllImport ("/System/Library/Frameworks/CFNetwork.framework/CFNetwork")]
		private static extern bool CFHostCancelInfoResolution (IntPtr theHost, HostInfoType info);

		[DllImport ("/System/Library/Frameworks/CFNetwork.framework/CFNetwork")]
		private static extern IntPtr CFHostGetAddressing(IntPtr theHost, ref bool hasBeenResolved);

		[DllImport ("/System/Library/Frameworks/CFNetwork.framework/CFNetwork")]
		private static extern IntPtr CFHostGetNames(IntPtr theHost, ref bool hasBeenResolved);

		public IntPtr Handle {
			get { return handle; }
		}

		/// <summary>
		/// The handle comes from a Create call, so this object owns it. The CFString wrapper is
		/// disposed right after the handle is created.
		/// </summary>
		public HostResolver (string name)
		{
			using (var hostname = new CFString (name)) {
				handle = CFHostCreateWithName (IntPtr.Zero, hostname.Handle);
			}
		}

		/// <summary>
		/// The address is turned into raw sockaddr bytes with port 0, held in a CFData, and that
		/// CFData is passed to CFHostCreateWithAddress. The buffer is disposed as soon as the host
		/// exists.
		/// </summary>
		public HostResolver (IPAddress address)
		{
			using (var data = new Assets.SocketAddress (new IPEndPoint (address, 0))) {
				handle = CFHostCreateWithAddress (IntPtr.Zero, data.Pointer);
			}
		}

		~HostResolver ()
		{
			Release (false);
		}

		protected virtual void Release (bool disposing)
		{
			if (handle != IntPtr.Zero) {
				CoreFoundationNative.CFRelease (handle);
				handle = IntPtr.Zero;
			}
		}

		public void Dispose ()
		{
			Release (true);
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// These values are passed directly to CFHostStartInfoResolution to pick what is resolved.
		/// </summary>
		enum HostInfoType {
			Addresses = 0,
			Names = 1,
			Reachability = 2
		}

		/// <summary>
		/// The fields match CFStreamError, a CFIndex domain followed by a 32-bit code, so CFNetwork
		/// can fill the struct by reference.
		/// </summary>
		struct HostError {
			public nint Domain;
			public int Code;
		}

		/// <summary>
		/// A non-zero error code is checked before the return flag. With throwOnErrors false,
		/// either failure returns an empty array instead of throwing.
		/// </summary>
		public string [] GetNames (bool throwOnErrors)
		{
			var error = new HostError ();
			var result = CFHostStartInfoResolution (handle, HostInfoType.Names, ref error);
			if (error.Code != 0) {
				if (throwOnErrors)
					throw new System.Exception (string.Format (StringTable.GetText1 (), StringTable.GetText2 (), error.Code, error.Domain));
				else
					return new string [] { };
			}

			if (!result){
				if (throwOnErrors)
					throw new System.Exception (StringTable.GetText3 ());
				else
					return new string [] { };
			}
			try {
				// The names array is wrapped without ownership, so ArrayHandle retains it and
				// releases that retain when the using block ends.
				using (var array = new ArrayHandle (CFHostGetNames (handle, ref result))) {
					var num = array.Count;
					var names = new string [(long)num];
					for (var i = 0; i < num; i++) {
						var item = array.GetValue (i);
						names[i] = CFString.FromHandle (item);
					}
					return names;
				}
			} finally {
				CFHostCancelInfoResolution (handle, HostInfoType.Addresses);
			}
		}

		/// <summary>
		/// Unlike GetNames, every failure here throws a HostLookupException.
		/// </summary>
		public IPAddress [] GetAddresses ()
		{
			var error = new HostError ();
			bool result = CFHostStartInfoResolution (handle, HostInfoType.Addresses, ref error);
			if (error.Code != 0)
				throw new HostLookupException (StringTable.GetText4 ());

			if (!result)
				throw new HostLookupException (StringTable.GetText3 ());

			try {
				using (var array = new ArrayHandle (CFHostGetAddressing (handle, ref result))) {
					var num = array.Count;
					var addresses = new IPAddress [(long)num];
					for (var i = 0; i < num; i++) {
						var item = array.GetValue (i);
						// unpack sockaddr
						var address = CFDataHelper.ToBytes (item);
						// Each entry is a raw sockaddr, and byte 1 holds the address family. For
						// example, a 16-byte entry with byte 1 equal to 2 gives an IPv4 address
						// from bytes 4 to 7, while family 30 takes 16 bytes from offset 8. Any
						// other family throws.
						if (address.Length < 8)
							throw new HostLookupException (StringTable.GetText5 () + BitConverter.ToString (address));
						else {
							byte[] bytes;
							if (address[1] == 2) { // AF_INET
								bytes = new byte[4];
								Buffer.BlockCopy (address, 4, bytes, 0, 4);
							} else if (address[1] == 30) { // AF_INET6
								bytes = new byte[16];
								Buffer.BlockCopy (address, 8, bytes, 0, 16);
							} else
								throw new HostLookupException (StringTable.GetText6 () + BitConverter.ToString (address));

							addresses [i] = new IPAddress (bytes);
						}
					}

					return addresses;
				}
			} finally {
				// This runs on both the return and the exception paths.
				CFHostCancelInfoResolution (handle, HostInfoType.Addresses);
			}
		}
	}
}
