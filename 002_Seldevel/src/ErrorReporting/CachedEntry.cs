using System.Linq;

namespace ErrorReporting
{
	/// <summary>
	/// A route: the hosts of a trace by hop, as the sample sets that were taken over it share it.
	/// </summary>
	public class CachedEntry
	{
		private long id;
		private long hash;

		/// <summary>
		/// Raised with the old id and hash when either changes.
		/// </summary>
		public event RangeHandler KeysChanged;

		public long Id
		{
			get { return id; }
			set { SetKeys(value, hash); }
		}

		/// <summary>
		/// The hash of the route's addresses; 0 while it has none.
		/// </summary>
		public long Hash
		{
			get { return hash; }
			set { SetKeys(id, value); }
		}

		/// <summary>
		/// True once the hops no longer change, so a host's slot can be remembered.
		/// </summary>
		public bool IsStable { get; set; }

		/// <summary>
		/// The number of sample sets taken over this route.
		/// </summary>
		public int UseCount { get; set; }

		public RouteHosts Hops { get; set; } = new RouteHosts();

		/// <summary>
		/// When the route was first seen (unix ms); -1 while not known.
		/// </summary>
		public long FirstSeen { get; set; } = -1;

		/// <summary>
		/// True while a change of the route has not been saved.
		/// </summary>
		public bool IsDirty { get; set; }

		/// <summary>
		/// The addresses of the hops, for messages.
		/// </summary>
		public string Description
		{
			get { return string.Join(" ", Hops.Select(hop => hop.Key + ":" + hop.Value?.IPAddress)); }
		}

		private void SetKeys(long newId, long newHash)
		{
			long oldId = id, oldHash = hash;
			id = newId;
			hash = newHash;
			if (oldId != newId || oldHash != newHash)
				KeysChanged?.Invoke(this, oldId, oldHash);
		}

		/// <summary>
		/// Finds the hop of the host.
		/// </summary>
		public bool TryGetSlot(int hostId, out ushort slot)
		{
			foreach (var hop in Hops)
			{
				if (hop.Value != null && hop.Value.HostID == hostId)
				{
					slot = hop.Key;
					return true;
				}
			}
			slot = 0;
			return false;
		}
	}
}
