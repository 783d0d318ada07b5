using System.Linq;
using System.Reflection;
using FileWatch;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Met when a host of the trace's route has an address the mask matches ("10.0.0.1", "10.0.*.*", "10.0.0.0/8").
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class RouteHasIPCondition : AlertCondition
    {
        public override string TypeID => "RouteHasIP";

        public override string TypeName => "Route has an IP address";

        [Setting("")]
        public string IPAddress { get; set; }

        public override bool IsMet(ICollector collector, int hostID, ITraceEventArgs traceEvent)
        {
            var mask = new IPAddressMask(IPAddress);
            var hosts = collector.GetHosts(traceEvent.RouteHosts ?? collector.GetHostIDs());
            return hosts.Any(host => host?.IPAddress != null && mask.Matches(host.IPAddress));
        }
    }
}
