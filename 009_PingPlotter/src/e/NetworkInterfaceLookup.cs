using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace e
{
	/// <summary>The network interface the system sends to an address through.</summary>
	public static class NetworkInterfaceLookup
	{
		/// <summary>
		/// The interface holding the local address the system picks for the address (a UDP socket connected to it: nothing is
		/// sent), or null when none has it.
		/// </summary>
		public static NetworkInterface GetInterfaceForAddress(IPAddress address)
		{
			using (var socket = new Socket(address.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
			{
				socket.Connect(address, 9);
				IPAddress local = ((IPEndPoint)socket.LocalEndPoint).Address;
				return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(networkInterface => networkInterface.GetIPProperties().UnicastAddresses.Any(unicast => unicast.Address.Equals(local)));
			}
		}
	}
}
