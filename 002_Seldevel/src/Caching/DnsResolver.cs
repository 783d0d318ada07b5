using System.Net;
using System.Net.Sockets;
using DeviceDiscovery;
using Events;

namespace Caching
{
	/// <summary>
	/// Host names and addresses from the system's resolver (System.Net.Dns).
	/// </summary>
	public class DnsResolver : IDnsResolver
	{
		public IPAddress[] ResolveHost(string hostName, AddressFamily addressFamily)
		{
			try
			{
				return Dns.GetHostAddresses(hostName, addressFamily);
			}
			catch (SocketException e)
			{
				throw new AddressResolutionException(e.Message, e);
			}
		}

		public string[] ReverseLookup(IPAddress address, bool useCache)
		{
			return new ReverseDnsResolver().ResolveAddresses(address, useCache);
		}
	}
}
