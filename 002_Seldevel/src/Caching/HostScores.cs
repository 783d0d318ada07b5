using System.Collections.Generic;
using ErrorReporting;

namespace Caching
{
	/// <summary>
	/// The latencies of one sample set by hop (slot) of its route.
	/// </summary>
	public class HostScores : SortedList<ushort, float>
	{
		public HostScores(int capacity) : base(capacity)
		{
		}

		public static HostScores ForRoute(RouteHosts hops)
		{
			return new HostScores(hops.Count);
		}
	}
}
