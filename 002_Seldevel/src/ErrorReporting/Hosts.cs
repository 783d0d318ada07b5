using System.Collections.Generic;
using System.Linq;
using System.Net;
using AlertClient;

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
			if (hosts != null)
				foreach (NetworkHost host in hosts)
					byId[host.HostID] = host;
		}

		public NetworkHost TargetHost { get; set; }

		/// <summary>
		/// True for a set made to load the samples of its target alone.
		/// </summary>
		public bool IsTemporaryForShortDataLoad { get; set; }

		public void SetTargetHostForShortDataLoad(NetworkHost host)
		{
			TargetHost = host;
			if (host != null)
				byId[host.HostID] = host;
		}

		/// <summary>
		/// The host of the hops that gave no reply; it has no host id of its own.
		/// </summary>
		public NetworkHost EmptyHost { get; private set; } = new NetworkHost(0, string.Empty, IPAddress.Any);

		public void AddHostWithKnownID(NetworkHost host)
		{
			byId[host.HostID] = host;
		}

		public void ReplaceEmptyHost(NetworkHost host)
		{
			EmptyHost = host;
		}

		/// <summary>
		/// The host stored under the id, or null.
		/// </summary>
		public NetworkHost GetByDbID(long dbId)
		{
			return EmptyHost.GetDbId() == dbId ? EmptyHost : byId.Values.FirstOrDefault(host => host.GetDbId() == dbId);
		}

		public NetworkHost GetHostByHostID(int hostId)
		{
			return byId.TryGetValue(hostId, out NetworkHost host) ? host : null;
		}
	}
}
