/*
 * Defines per-host route statistics over a time range and the class that holds them.
 * IRouteHostStats bundles the stats with the route's host ids, and SetStatDefs hands one
 * StatDefinitionList to each stat.
 */
using ErrorReporting;
using IcmpSockets;
using Remoting;

namespace Seldevel.Model
{
	/// <remarks>Remoted</remarks>
    [Contract(1)]
    public interface IRouteHostStat
    {
        [Member(1)]
        int HostID { get; set; }
        [Member(2)]
        System.DateTime RangeStart { get; set; }
        [Member(3)]
        System.DateTime RangeEnd { get; set; }
        // The values by statistic, as they cross remoting.
        [Member(4)]
        string SerializedValues { get; set; }
        StatDefinitionList StatDefs { get; }
        T GetValue<T>(ColumnToken<T> columnType, T defaultValue = default(T));
        T GetValue<T>(IHostStatDef columnType, T defaultValue = default(T));
        void SetValue<T>(ColumnToken<T> columnType, T value);
        void SetValue(IHostStatDef columnType, object value);
        void ClearStats();
    }

	/// <remarks>Remoted</remarks>
    [Contract(1)]
    public interface IRouteHostStats
    {
        [Member(1)]
        IRouteHostStat[] Stats { get; set; }
        [Member(2)]
        int[] RouteHosts { get; set; }
        void SetStatDefs(StatDefinitionList statDefs);
    }
}

namespace Seldevel.Model
{
	/// <summary>
	/// The statistics of the hosts of a route over a time range, as a collector gives them.
	/// </summary>
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	[ConstructClass(ConstructType.PoolObject)]
	public class RouteHostStats : IRouteHostStats
	{
		public IRouteHostStat[] Stats { get; set; }
		public int[] RouteHosts { get; set; }

		/// <summary>
		/// The foreach casts each element to StatsHolder, because IRouteHostStat's StatDefs has no
		/// setter. A null Stats array throws NullReferenceException before anything is set. A null
		/// element also throws NullReferenceException, and an element of another type throws
		/// InvalidCastException. In both element cases, earlier elements keep the new definitions.
		/// </summary>
		public void SetStatDefs(StatDefinitionList statDefs)
		{
			foreach (StatsHolder stat in Stats)
				stat.StatDefs = statDefs;
		}
	}
}
