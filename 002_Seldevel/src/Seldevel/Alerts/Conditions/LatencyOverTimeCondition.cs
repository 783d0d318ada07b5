using System;
using System.Reflection;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Met when the host's average latency or packet loss over the past seconds reaches its threshold (0: not checked).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class LatencyOverTimeCondition : AlertCondition
    {
        public override string TypeID => "LatencyOverTime";

        public override string TypeName => "Latency or packet loss over time";

        [Setting(60)]
        public int PastSeconds { get; set; }

        [Setting(200)]
        public int LatencyThreshold { get; set; }

        [Setting(10)]
        public int PacketLossThreshold { get; set; }

        public override bool IsMet(ICollector collector, int hostID, ITraceEventArgs traceEvent)
        {
            var samples = GetSamples(collector, hostID, traceEvent.TraceDate, TimeSpan.FromSeconds(PastSeconds), TraceInterval(collector));
            if (samples.Count == 0)
                return false;
            return (LatencyThreshold > 0 && AverageLatency(samples) > LatencyThreshold) ||
                   (PacketLossThreshold > 0 && LossPercent(samples) >= PacketLossThreshold);
        }
    }
}
