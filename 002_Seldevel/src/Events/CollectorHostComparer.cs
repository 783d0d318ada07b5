using MagHubClient;
using System.Collections.Generic;

namespace Events
{
	public class CollectorHostComparer : IComparer<RouteHostEntry>
	{
		public int Compare(RouteHostEntry x, RouteHostEntry y)
		{
			string xID = x.Collector.CollectorID + x.Host.HostID.ToString();
			string yID = y.Collector.CollectorID + y.Host.HostID.ToString();
			return xID.CompareTo(yID);
		}
	}
}
