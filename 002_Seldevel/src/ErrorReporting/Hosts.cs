using System.Collections.Generic;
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

		public NetworkHost TargetHost { get; private set; }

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

		public NetworkHost GetHostByHostID(int hostId)
		{
			return byId.TryGetValue(hostId, out NetworkHost host) ? host : null;
		}
	}
}
