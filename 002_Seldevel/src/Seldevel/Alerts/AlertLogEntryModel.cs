/*
 * Pairs an alert log entry with a host name for display; description, condition state and
 * timestamp read through to the wrapped entry on every access.
 */
using System;
using System.Reflection;

namespace Seldevel.Alerts
{
    [Obfuscation(ApplyToMembers = true)]
    public class AlertLogEntryModel
    {
        private readonly string _hostName;
        private readonly AlertLogEntry _entry;

        public string Description => _entry.ActionDesc;
        public ConditionTriggeredState ConditionState => _entry.ConditionState;
        public DateTime Timestamp => _entry.Timestamp;
        public string HostName => _hostName;

        public AlertLogEntryModel(AlertLogEntry entry, string hostName)
        {
            _entry = entry;
            _hostName = hostName;
        }
    }
}
