using System;
using System.Linq;
using System.Reflection;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Met when at least FailCount of the host's last SampleCount samples were lost or slower than the threshold.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class LatencySampleCountCondition : AlertCondition
    {
        public override string TypeID => "LatencySampleCount";

        public override string TypeName => "Latency or loss in a number of samples";

        [Setting(10)]
        public int SampleCount { get; set; }

        [Setting(5)]
        public int FailCount { get; set; }

        [Setting(200)]
        public int LatencyThreshold { get; set; }

        public override bool IsMet(ICollector collector, int hostID, ITraceEventArgs traceEvent)
        {
            var interval = TraceInterval(collector);
            var samples = GetSamples(collector, hostID, traceEvent.TraceDate, TimeSpan.FromTicks(interval.Ticks * (SampleCount + 1)), interval);
            // the buckets come newest first
            var failed = samples.Take(SampleCount).Count(p => p.LostPacketCount > 0 || p.AverageLatency > LatencyThreshold);
            return failed >= FailCount;
        }
    }
}
