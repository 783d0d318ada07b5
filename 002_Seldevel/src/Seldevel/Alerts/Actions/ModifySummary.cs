using System.Reflection;
using Annotations;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
    /// <summary>
    /// Adds the host to a summary while the condition fails, and takes it out again once it passes.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ModifySummary : AlertAction
    {
        public ModifySummary()
        {
            StateTrigger = ConditionStateTrigger.NotifyOnFailAndPass;
        }

        public override string TypeID => "ModifySummary";

        public override string TypeName => "Modify a Summary";

        [Setting("")]
        public string SummaryID { get; set; }

        public override void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
        {
            var summary = PingServer.FindSummaryByUniqueID(SummaryID);
            if (state == AlertRepeatMode.Multiple)
                summary.AddHost(Collector.CollectorID, Host.HostID);
            else
                summary.RemoveHost(Collector.CollectorID, Host.HostID);
            LastPerformResultDescription = (state == AlertRepeatMode.Multiple ? "Added to the summary " : "Removed from the summary ") + summary.Name;
        }
    }
}
