using System;
using System.Reflection;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    /// <summary>
    /// Met on the first trace after each interval, counted from the first trace it sees.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class TimerCondition : AlertCondition
    {
        private DateTime m_Next;

        public override string TypeID => "Timer";

        public override string TypeName => "Timer";

        [Setting(3600)]
        public int IntervalSeconds { get; set; }

        public override bool IsMet(ICollector collector, int hostID, ITraceEventArgs traceEvent)
        {
            var met = m_Next != default(DateTime) && traceEvent.TraceDate >= m_Next;
            if (met || m_Next == default(DateTime))
                m_Next = traceEvent.TraceDate + TimeSpan.FromSeconds(IntervalSeconds);
            return met;
        }
    }
}
