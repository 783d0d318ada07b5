using System.Reflection;
using Annotations;
using Seldevel.Model;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Traces the full route while the condition fails, and the final hop only again once it passes.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class RouteAdjustment : AlertAction
    {
        public RouteAdjustment()
        {
            StateTrigger = ConditionStateTrigger.NotifyOnFailAndPass;
        }

        public override string TypeID => "RouteAdjustment";

        public override string TypeName => "Adjust the Traced Route";

        public override void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            var fullRoute = state == AlertRepeatMode.Multiple;
            Collector.AdjustRoute(fullRoute);
            LastPerformResultDescription = fullRoute ? "Tracing the full route" : "Tracing the final hop only";
        }
    }
}
