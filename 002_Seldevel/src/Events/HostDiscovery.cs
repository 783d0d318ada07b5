/*
 * Turns a target's settings into one IP address: a set static address is returned as is, otherwise
 * the host name is resolved through the given DNS resolver and one result is chosen. Selection
 * keeps only IPv4 and IPv6 results and throws AddressResolutionException when none remain or none
 * has the requested address type. Otherwise it prefers the first address of that type. The async
 * entry point runs the lookup on the thread pool but chooses the address the same way.
 */
using aka;
using Caching;
using MagHubClient;
using MagHubShared;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Events
{
	public class AddressResolutionException : Exception
	{
		public AddressResolutionException(string message) : base(message)
		{
		}

		public AddressResolutionException(string message, SocketException inner) : base(message, inner)
		{

		}
	}

	public class AddressResolver
	{
		/// <summary>
		/// With TypeFilter Any or only one address left, the first address is returned; otherwise
		/// it is the first of the filtered type, e.g. a DNS order of [a, b] where only b has that
		/// type gives b.
		/// </summary>
		static IPAddress GetFirstAvailableIP(IPAddress[] hostAddresses, TargetResolver settings)
		{
			hostAddresses = hostAddresses.Where(x => x.AddressFamily == AddressFamily.InterNetwork || x.AddressFamily == AddressFamily.InterNetworkV6).ToArray();

			if (hostAddresses.Length == 0)
			{
				throw new AddressResolutionException(Messages2.HostNotFoundGenericNoIPMessage);
			}

			if (settings.TypeFilter != AddressType.Any && !hostAddresses.Any(x => x.AddressFamily.GetAddressType() == settings.TypeFilter))
			{
				throw new AddressResolutionException(Messages2.HostNotFoundFilterNoIPMessageFormatString + settings.TypeFilterDescription + Messages2.HostNotFoundFilterNoIPMessageSuffix);
			}

			if (settings.TypeFilter == AddressType.Any || hostAddresses.Length == 1)
			{
				return hostAddresses[0];
			}

			foreach (IPAddress addr in hostAddresses)
			{
				if (addr.AddressFamily.GetAddressType() == settings.TypeFilter)
				{
					return addr;
				}
			}

			return hostAddresses[0];
		}

		private static IPAddress[] GetIPAddressesForHost(IDnsResolver dnsResolver, TargetResolver settings)
		{
			return dnsResolver.ResolveHost(settings.HostName, settings.HostProtocol);
		}

		public static IPAddress Resolve(IDnsResolver dnsResolver, TargetResolver settings)
		{
			// IPAddress.None means no static address is set; Equals compares the address values.
			if (!settings.StaticIPAddress.Equals(IPAddress.None))
			{
				return settings.StaticIPAddress;
			}

			IPAddress[] hostAddresses = GetIPAddressesForHost(dnsResolver, settings);

			return GetFirstAvailableIP(hostAddresses, settings);
		}

		public static async Task<IPAddress> ResolveAsync(IDnsResolver dnsResolver, TargetResolver settings)
		{
			if (!settings.StaticIPAddress.Equals(IPAddress.None))
			{
				return settings.StaticIPAddress;
			}

			// Task.Run keeps the synchronous DNS lookup off the caller's thread.
			IPAddress[] hostAddresses = await Task.Run(() => GetIPAddressesForHost(dnsResolver, settings));

			return GetFirstAvailableIP(hostAddresses, settings);
		}
	}
}
