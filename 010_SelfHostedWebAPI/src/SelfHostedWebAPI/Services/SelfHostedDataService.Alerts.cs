using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Alerts;
using Seldevel.Controller;
using SharedWebAPI.Controllers;
using SharedWebAPI.Services;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        /// <summary>
        /// The alert system's log since the time given, with the target and agent of each entry's session.
        /// </summary>
        public async Task<List<DataController.AlertEventLogEntryDTO>> GetAlertEventLog(DateTime includeAfter)
        {
            var entries = new List<DataController.AlertEventLogEntryDTO>();
            foreach (AlertLogEntry entry in _selfHostedPingServerService.GetAlertSystem().GetAlertLogEntries().Where(e => e.Timestamp > includeAfter))
            {
                ICollector collector = await _selfHostedPingServerService.GetCollectorBySessionID(entry.SessionID);
                entries.Add(new DataController.AlertEventLogEntryDTO
                {
                    Timestamp = entry.Timestamp,
                    TargetName = collector?.OriginalTarget,
                    AgentName = collector?.GetSentinelName(),
                    AgentUniqueId = collector?.SentinelID,
                    SessionUniqueId = entry.SessionID,
                    Description = entry.ActionDesc,
                    Trigger = entry.ConditionState.ToString()
                });
            }
            return entries;
        }

        public Task<bool> HasAnAlertConfigured()
        {
            return Task.FromResult(_selfHostedPingServerService.GetAlertSystem().GetAlertConfigCount() > 0);
        }

        /// <summary>
        /// The engine pings the hosts of a route only by tracing it: there is no direct ping of one host.
        /// </summary>
        public Task UseDirectPing(string sessionId, int hostId)
        {
            throw new NotSupportedException("Direct ping of a route host is not available in self-hosted PingPlotter.");
        }

        public Task StopUsingDirectPing(string sessionId, int hostId)
        {
            throw new NotSupportedException("Direct ping of a route host is not available in self-hosted PingPlotter.");
        }
    }
}
