using System.Linq;
using System.Reflection;
using Seldevel.Controller;
using Seldevel.Model;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Met on the trace whose route differs from the route of the trace before it.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class RouteChangedCondition : AlertCondition
    {
        private int[] m_LastRoute;

        public override string TypeID => "RouteChanged";

        public override string TypeName => "Route changed";

        public override bool IsMet(ICollector collector, int hostID, ITraceEventArgs traceEvent)
        {
            var route = traceEvent.RouteHosts;
            if (route == null)
                return false;
            var changed = m_LastRoute != null && !m_LastRoute.SequenceEqual(route);
            m_LastRoute = route;
            return changed;
        }
    }
}
