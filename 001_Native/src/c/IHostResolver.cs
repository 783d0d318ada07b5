using System.Net;
using System.Net.Sockets;

namespace c {
	// The shape of 002's Caching.IDnsResolver (ResolveHost, ReverseLookup) under the names the native resolvers use.
	public interface IHostResolver {
		IPAddress[] GetAddresses (string url, AddressFamily type);

		string[] GetNames (IPAddress ipAddress, bool throwOnErrors);
	}
}
