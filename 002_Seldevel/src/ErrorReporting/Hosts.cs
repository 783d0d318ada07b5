using System.Collections.Generic;
using System.Linq;
using System.Net;
using AlertClient;
using FileWatch;

namespace ErrorReporting
{
	/// <summary>
	/// The hosts of a trace by host id, and its target.
	/// </summary>
	public class Hosts
	{
		private readonly Dictionary<int, NetworkHost> byId = new Dictionary<int, NetworkHost>();

		public Hosts(IEnumerable<NetworkHost> hosts)
		{
			byId[EmptyHost.HostID] = EmptyHost;
			if (hosts != null)
				foreach (NetworkHost host in hosts)
					byId[host.HostID] = host;
		}

		public NetworkHost TargetHost { get; set; }

		/// <summary>
		/// The host of a hop that gave no reply (id 0, no address).
		/// </summary>
		public NetworkHost EmptyHost { get; private set; } = new NetworkHost(0, string.Empty, IPAddress.Any);

		/// <summary>
		/// True for a set made to load the samples of its target alone.
		/// </summary>
		public bool IsTemporaryForShortDataLoad { get; set; }

		public void SetTargetHostForShortDataLoad(NetworkHost host)
		{
			SetTargetHost(host);
		}

		public void SetTargetHost(NetworkHost host)
		{
			TargetHost = host;
			if (host != null)
				AddHostWithKnownID(host);
		}

		public void AddHostWithKnownID(NetworkHost host)
		{
			lock (byId)
				byId[host.HostID] = host;
		}

		/// <summary>
		/// A new host for the address, with the next free id.
		/// </summary>
		public NetworkHost AddHost(IPAddress address)
		{
			lock (byId)
			{
				NetworkHost host = new NetworkHost(byId.Keys.Max() + 1, string.Empty, address);
				byId[host.HostID] = host;
				return host;
			}
		}

		public void ReplaceEmptyHost(NetworkHost host)
		{
			lock (byId)
			{
				byId.Remove(EmptyHost.HostID);
				EmptyHost = host;
				byId[host.HostID] = host;
			}
		}

		/// <summary>
		/// The host stored under the id, or null.
		/// </summary>
		public NetworkHost GetByDbID(long dbId)
		{
			lock (byId)
				return EmptyHost.GetDbId() == dbId ? EmptyHost : byId.Values.FirstOrDefault(host => host.GetDbId() == dbId);
		}

		public NetworkHost GetHostByHostID(int hostId)
		{
			lock (byId)
				return byId.TryGetValue(hostId, out NetworkHost host) ? host : null;
		}

		/// <summary>
		/// The host of the address, the empty host left out; null when there is none.
		/// </summary>
		public NetworkHost FindByAddress(IPAddress address)
		{
			lock (byId)
				return byId.Values.FirstOrDefault(host => host != EmptyHost && AddressComparer.AreSame(host.IPAddress, address));
		}

		public NetworkHost[] GetHosts()
		{
			lock (byId)
				return byId.Values.Where(host => host != EmptyHost).ToArray();
		}
	}
}
