using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts
{
    /// <summary>
    /// The condition part of an alert: its [Setting] members come from the condition's config, and it is checked
    /// for the alert's host on each trace of the host's collector.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public abstract class AlertCondition : SettingsBase
    {
        private AlertConditionConfig m_Config;

        public abstract string TypeID { get; }

        public abstract string TypeName { get; }

        public string ConditionType { get; set; }

        public AlertConditionConfig GetConfig()
        {
            return m_Config;
        }

        public void SetConfig(AlertConditionConfig config)
        {
            m_Config = config;
            if (config.ConfigData != null)
                DeserializeInto(config.ConfigData.ToString(), this);
        }

        /// <summary>
        /// True when the alert's condition is met (the condition fails) for the host with this trace.
        /// </summary>
        public abstract bool IsMet(ICollector collector, int hostID, ITraceEventArgs traceEvent);

        /// <summary>
        /// The buckets of the host's samples in the span before the trace, the ones that hold data.
        /// </summary>
        protected static List<IDataPointBucket> GetSamples(ICollector collector, int hostID, DateTime end, TimeSpan span, TimeSpan perBucket)
        {
            var buckets = collector.GetDataPointBuckets(hostID, end - span, end, Math.Max(1, perBucket.Ticks), true);
            return buckets?.Points?.Where(p => p.HasData).ToList() ?? new List<IDataPointBucket>();
        }

        /// <summary>
        /// The collector's trace interval (one second while it has none): the size of the buckets a condition reads, so that
        /// a window of the past seconds is held to within one trace of its length.
        /// </summary>
        protected static TimeSpan TraceInterval(ICollector collector)
        {
            var interval = collector.GetTraceInterval();
            return interval > TimeSpan.Zero ? interval : TimeSpan.FromSeconds(1);
        }

        protected static double AverageLatency(List<IDataPointBucket> samples)
        {
            var count = samples.Sum(p => p.LatencyCount);
            return count == 0 ? 0 : samples.Sum(p => (double)p.AverageLatency * p.LatencyCount) / count;
        }

        protected static double LossPercent(List<IDataPointBucket> samples)
        {
            var lost = samples.Sum(p => p.LostPacketCount);
            return lost * 100.0 / (lost + samples.Sum(p => p.LatencyCount));
        }
    }
}
