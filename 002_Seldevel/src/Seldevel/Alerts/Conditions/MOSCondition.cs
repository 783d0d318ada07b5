using System;
using System.Linq;
using System.Reflection;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Met when the call quality the host's latency, jitter and loss over the past seconds give (MOS, 1 to 4.4,
    /// by the E-model's simplified R factor) falls below the threshold.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class MOSCondition : AlertCondition
    {
        public override string TypeID => "MOS";

        public override string TypeName => "Call quality (MOS)";

        [Setting(60)]
        public int PastSeconds { get; set; }

        [Setting(3.5)]
        public double MOSThreshold { get; set; }

        public override bool IsMet(ICollector collector, int hostID, ITraceEventArgs traceEvent)
        {
            var span = TimeSpan.FromSeconds(PastSeconds);
            var samples = GetSamples(collector, hostID, traceEvent.TraceDate, span, span);
            if (samples.Count == 0)
                return false;
            var mos = Events.RouteHostEntry.CallQuality(AverageLatency(samples), samples.Average(p => p.Jitter), LossPercent(samples));
            return mos < MOSThreshold;
        }
    }
}
