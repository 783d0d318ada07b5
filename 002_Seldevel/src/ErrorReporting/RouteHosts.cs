using System.Collections.Generic;
using System.Linq;
using AlertClient;

namespace ErrorReporting
{
	/// <summary>
	/// The hosts of a route by hop number (slot), the first hop being 1.
	/// </summary>
	public class RouteHosts : SortedList<ushort, NetworkHost>
	{
		public bool HasSameHosts(RouteHosts other)
		{
			return other != null && Count == other.Count && this.All(hop => other.TryGetValue(hop.Key, out NetworkHost host) && host?.HostID == hop.Value?.HostID);
		}

		/// <summary>
		/// The highest hop number; 0 for a route without hops.
		/// </summary>
		public ushort LastHopNumber
		{
			get { return Count == 0 ? (ushort)0 : Keys[Count - 1]; }
		}

		public int[] GetHostIDs()
		{
			return Values.Select(host => host?.HostID ?? -1).ToArray();
		}

		/// <summary>
		/// The route's hash: FNV-1a of its host ids, kept to 31 bits, as the storage reads a route's hash as a 32-bit int.
		/// </summary>
		public long GetHash()
		{
			return Annotations.FnvHasher.ComputeHash(string.Join(",", GetHostIDs())) & int.MaxValue;
		}
	}
}
