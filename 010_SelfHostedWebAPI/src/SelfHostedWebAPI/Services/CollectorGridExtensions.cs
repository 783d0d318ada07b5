using System.Collections.Generic;
using System.Linq;
using ErrorReporting;
using Seldevel.Controller;
using Seldevel.Model;
using SharedWebAPI.Models;
using Targets;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// A collector as the web interface's grids show it: its details, and a row for each host of its route.
    /// </summary>
    public static class CollectorGridExtensions
    {
        public static HostRowSnapshot CreateSessionSnapshot(this ICollector collector, IHost host, int hopNum, IRouteHostStat stat)
        {
            return new HostRowSnapshot(collector, host, hopNum, stat);
        }

        public static TargetDetailsDTO GetGridDetails(this ICollector collector)
        {
            IHost target = collector.GetTargetHost();
            Seldevel.Common.IDateTimeRange range = collector.GetDataTemporals();
            return new TargetDetailsDTO
            {
                ConfigurationID = collector.GetConfigurationID(),
                TargetDescription = collector.OriginalTarget,
                TargetIPAddress = target?.IPAddress?.ToString(),
                TargetDNSName = target?.HostName,
                TargetHostID = new ParsedSessionId(collector.SessionID, target?.HostID).Serialize(),
                IsRunning = collector.GetStatus() == CollectorStatus.Running,
                TraceInterval = collector.GetTraceInterval().TotalSeconds,
                FirstSample = range.Start,
                LatestSample = range.End,
                HubSentinelID = collector.HubSentinelID
            };
        }
    }

    /// <summary>
    /// One host of a collector's route with its statistics over a time range.
    /// </summary>
    public class HostRowSnapshot
    {
        private readonly ICollector collector;
        private readonly IHost host;
        private readonly int hopNum;
        private readonly IRouteHostStat stat;

        public HostRowSnapshot(ICollector collector, IHost host, int hopNum, IRouteHostStat stat)
        {
            this.collector = collector;
            this.host = host;
            this.hopNum = hopNum;
            this.stat = stat;
        }

        public string SessionID => collector.SessionID;

        /// <summary>
        /// The row: the host's address, name and latencies; its custom values in the columns asked for.
        /// </summary>
        public TraceGraphRowDTO CreateRowDTO(IEnumerable<ColumnDef> columns)
        {
            StatDefinitionList defs = stat.StatDefs;
            int sent = stat.GetValue(defs.Sent, 0);
            int lost = stat.GetValue(defs.Lost, 0);
            TraceGraphRowDTO row = new TraceGraphRowDTO
            {
                UniqueID = new ParsedSessionId(SessionID, host.HostID).Serialize(),
                IP = host.IPAddress?.ToString(),
                DNSName = host.HostName,
                PL = sent > 0 ? lost * 100f / sent : 0f,
                Minimum = stat.GetValue(defs.MinLatency, float.NaN),
                Maximum = stat.GetValue(defs.MaxLatency, float.NaN),
                Average = stat.GetValue(defs.AverageLatency, float.NaN),
                Current = stat.GetValue(defs.CurrentLatency, float.NaN),
                GoodCount = sent - lost,
                TotalCount = sent,
                HopNum = hopNum,
                HasAlert = collector.HostHasAlert(host.HostID)
            };
            List<string> names = columns.Select(def => def.Name).ToList();
            foreach (ColumnToken<string> custom in defs.CustomColumns.Where(token => names.Contains(token.Definition.Name)))
                row.Columns[custom.Definition.Name] = stat.GetValue(custom, null);
            return row;
        }
    }
}
