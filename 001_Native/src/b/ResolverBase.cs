using System.Net;
using System.Net.Sockets;

using c;

namespace b {
	// Gives a native resolver the members of 002's Caching.IDnsResolver; it implements that interface once 002 builds.
	public abstract class ResolverBase {
		public IPAddress[] ResolveHost (string hostName, AddressFamily addressFamily)
		{
			return ((IHostResolver)this).GetAddresses (hostName, addressFamily);
		}

		public string[] ReverseLookup (IPAddress address, bool useCache)
		{
			return ((IHostResolver)this).GetNames (address, false);
		}
	}
}
