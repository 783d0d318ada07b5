/*
 * Provides host lookups by making a new HostResolver for each call and disposing it before
 * returning. A forward lookup throws on failure, while a reverse lookup throws only if the caller
 * asks for it.
 */
using System;
using System.Net;
using System.Net.Sockets;

using b;

using c;

namespace Native {
	public class SystemDnsResolver : ResolverBase, IHostResolver, IDisposable {
		public static readonly SystemDnsResolver Instance = new SystemDnsResolver();

		public IPAddress[] GetAddresses (string url, AddressFamily type) {
			using(var host = new HostResolver (url)) {
				return host.GetAddresses ();
			}
		}

		public string [] GetNames(IPAddress ipAddress, bool throwOnErrors)
		{
			using(var host = new HostResolver (ipAddress)) {
				return host.GetNames (throwOnErrors);
			}
		}
			
		public void Dispose ()
		{
		}
	}
}
