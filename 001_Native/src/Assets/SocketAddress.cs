using System;
using System.Net;

using Native;

using Resources;

namespace Assets {

	/// <summary>
	/// Builds or parses BSD sockaddr layouts: byte 0 is the length, byte 1 the family, bytes 2-3
	/// the port in network byte order.
	/// </summary>
	class SocketAddress : SocketAddressBuffer {

		public SocketAddress(IPEndPoint endpoint) : base(ToSocketAddress(endpoint))
		{
		}

		internal static IPEndPoint ParseSockAddr (IntPtr handle)
		{
			using (var data = new SocketAddressBuffer(handle)) {
				// Byte 0 = length, byte 1 = address family
				if (data[1] == 30) { // AF_INET6
					// Big-endian port. Example: bytes 0x1F, 0x90 give 31*256 + 144 = 8080.
					var port = (data[2] << 8) + data[3];
					var address = new byte[16];
					// In sockaddr_in6 the address starts at offset 8, after the port and the
					// 4-byte flow info.
					Buffer.BlockCopy (data.Data, 8, address, 0, 16);
					return new IPEndPoint (new IPAddress(address), port);
				} else if (data[1] == 2) { // AF_INET
					var port = (data[2] << 8) + data[3];
					var address = new byte[4];
					// In sockaddr_in the address starts at offset 4, right after the port.
					Buffer.BlockCopy (data.Data, 4, address, 0, 4);
					return new IPEndPoint (new IPAddress (address), port);
				} else
					throw new ArgumentException ();
			}
		}

		static byte[] ToSocketAddress (IPEndPoint endpoint)
		{
			if (endpoint == null)
				throw new ArgumentNullException (StringTable.GetText9 ());

			if (endpoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
				// Socket address structure sockaddr_in (16 bytes for IPv4)
				var buffer = new byte [16];
					buffer[0] = 16; // Length (byte)
					buffer[1] = 2; // Address family AF_INET (byte)
					buffer[2] = (byte)(endpoint.Port >> 8); // Port MSB
					buffer[3] = (byte)(endpoint.Port & 0xFF); // Port LSB
				Buffer.BlockCopy (endpoint.Address.GetAddressBytes (), 0, buffer, 4, 4);
				return buffer;

			} else if  (endpoint.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) {
				// Socket address structure sockaddr_in6 (28 bytes for IPv6)
				var buffer = new byte [28];
					buffer[0] = 28; // Length (byte)
					buffer[1] = 30; // Address Family AF_INET6 (byte)
					buffer[2] = (byte)(endpoint.Port >> 8); // Port MSB
					buffer[3] = (byte)(endpoint.Port & 0xFF); // Port LSB
				// Flow info (bytes 4-7) and scope id (bytes 24-27) stay zero.
				Buffer.BlockCopy(endpoint.Address.GetAddressBytes(), 0, buffer, 8, 16);
				return buffer;
			} else
				throw new ArgumentException();
		}
	}
}
