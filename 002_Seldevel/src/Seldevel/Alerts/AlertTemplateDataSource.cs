/*
 * Holds the values an alert template is rendered from: the host, collector, alert name, action,
 * failed-condition count and agent name, all set by callers. Destination host and configuration
 * name are derived from the collector on each read, and the time properties read the clock on each
 * access, so none of them are cached.
 */
using System;
using System.Reflection;
using Annotations;
using Utils;
using Seldevel.Controller;
using Seldevel.Model;
using aka;

namespace Seldevel.Alerts
{
    /// <summary>
    /// This is a MODEL object for rendering alert templates.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AlertTemplateDataSource 
    {
        private IHost m_Host;
        private ICollector m_Collector;
        private string m_AlertName;
        private AlertAction m_AlertAction;
        private int m_ConditionFailedCount;
        private readonly string m_HistoryData;
        private string m_AgentName;

        public IHost Host { get => m_Host; set => m_Host = value; }
        [TemplateExposed] public ICollector Collector { get => m_Collector; set => m_Collector = value; }
        public string AlertName { get => m_AlertName; set => m_AlertName = value; }
        [TemplateExposed] public AlertAction AlertAction { get => m_AlertAction; set => m_AlertAction = value; }
        public int ConditionFailedCount { get => m_ConditionFailedCount; set => m_ConditionFailedCount = value; }

        public IHost DestinationHost => Collector?.TargetHost;
        /// <summary>
        /// Null when no collector is set; the fallback message covers both a missing collector and
        /// a null configuration name.
        /// </summary>
        public string ConfigName => Collector?.GetConfigurationName() ?? Messages2.NoConfiguration();
        public DateTime Now => Clock.Now;
        public DateTime UtcNow => Clock.UtcNow;
        public virtual string HistoryData => m_HistoryData;
        public string AgentName { get => m_AgentName; set => m_AgentName = value; }
    }
}
