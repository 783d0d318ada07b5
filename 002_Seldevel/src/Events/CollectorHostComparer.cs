/*
 * Orders route host entries by collector ID with culture-sensitive string comparison, then by host
 * ID to break ties.
 */
using MagHubClient;
using System.Collections.Generic;

namespace Events
{
	public class CollectorHostComparer : IComparer<RouteHostEntry>
	{
		public int Compare(RouteHostEntry x, RouteHostEntry y)
		{
			int result = string.Compare(x.Collector.CollectorID, y.Collector.CollectorID);
			if (result != 0)
				return result;
			return x.Host.HostID.CompareTo(y.Host.HostID);
		}
	}
}
