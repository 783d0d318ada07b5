using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using aka;
using Caching;
using ErrorReporting;
using IcmpSockets;
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Model;

namespace AlertClient
{
    /// <summary>
    /// A session's data as a .pp2 file: a gzip-compressed JSON document with the target, trace interval and configuration,
    /// the hosts, the routes (host ids by hop), the sample sets (route and each hop's latency; -1 lost, -2 none) and the
    /// comments, under a header naming the exporter's key and the time and zone it was saved in.
    /// </summary>
    public static class SessionExporter
    {
        /// <summary>
        /// Writes the collector's sample sets of the range (all without one), the latest maxLength of them.
        /// </summary>
        public static void Export(CallSession session, Stream buffer, string exportKey, DateTime savedAt, string zoneName, TimeSpan zoneOffset, int maxLength, TimeRange timeRange)
        {
            DateTime start = timeRange == null || timeRange.IsEmpty() ? DateTime.MinValue : new DateTime(timeRange.GetStartTicks(), DateTimeKind.Utc);
            DateTime end = timeRange == null || timeRange.IsEmpty() ? DateTime.MaxValue : new DateTime(timeRange.GetEndTicks(), DateTimeKind.Utc);
            session.EnsureSampleRangeLoaded(start, end, 0, maxLength);

            SessionFile file = new SessionFile
            {
                ExportKey = exportKey,
                SavedAt = savedAt,
                TimeZone = zoneName,
                UtcOffset = zoneOffset,
                Target = session.OriginalTarget,
                TargetHostID = session.TargetHost?.HostID ?? -1,
                TraceInterval = session.GetTraceInterval(),
                ConfigurationID = session.GetConfigurationID(),
                FirstStartedAt = session.FirstStartedAt,
                Hosts = session.Hosts.GetHosts().Select(h => new HostRecord { ID = h.HostID, IP = h.IPAddress?.ToString(), Name = h.HostName, Alias = h.AliasName }).ToList(),
                Comments = session.GetComments().Select(c => new CommentRecord { Date = c.Date, Text = c.Text }).ToList()
            };
            using (session.SampleSet.BeginOperation(Messages2.ExportSampleSets()))
            {
                List<TimedEntry> samples = session.SampleSet.Timeline.Values.Where(s => s.Timestamp >= start && s.Timestamp <= end).ToList();
                if (maxLength > 0 && samples.Count > maxLength)
                    samples = samples.GetRange(samples.Count - maxLength, maxLength);
                List<CachedEntry> routes = samples.Select(s => s.Entry).Distinct().ToList();
                file.Routes = routes.Select(r => r.Hops.GetHostIDs()).ToList();
                file.Samples = samples.Select(s => new SampleRecord
                {
                    Time = s.Timestamp,
                    Duration = s.Duration,
                    StartsTrace = s.IsDirty,
                    Route = routes.IndexOf(s.Entry),
                    Latencies = s.Entry.Hops.Keys.Select(slot => s.Hosts.TryGetValue(slot, out float latency) ? latency : FloatComparer.Missing).ToArray()
                }).ToList();
            }

            using (GZipStream zip = new GZipStream(buffer, CompressionLevel.Optimal, true))
            using (StreamWriter writer = new StreamWriter(zip, new UTF8Encoding(false)))
                JsonSerializer.CreateDefault().Serialize(writer, file);
        }

        /// <summary>
        /// Reads a file written by <see cref="Export"/> into a new collector: its target, interval, configuration, hosts,
        /// routes, the latest maxSamples sample sets (all for 0 or less) and comments.
        /// </summary>
        public static void Import(CallSession collector, Stream fileData, int maxSamples, ProgressInfo progress)
        {
            SessionFile file;
            using (GZipStream zip = new GZipStream(fileData, CompressionMode.Decompress, true))
            using (StreamReader reader = new StreamReader(zip, Encoding.UTF8))
            using (JsonTextReader json = new JsonTextReader(reader))
                file = JsonSerializer.CreateDefault().Deserialize<SessionFile>(json) ?? throw new InvalidDataException(Messages2.NotASessionFile());

            collector.SetConfiguration(file.ConfigurationID);
            collector.SetTraceInterval(file.TraceInterval);
            collector.OriginalTarget = file.Target;
            collector.FirstStartedAt = file.FirstStartedAt;
            foreach (HostRecord record in file.Hosts)
                collector.Hosts.AddHostWithKnownID(new NetworkHost(record.ID, record.Name ?? string.Empty, record.IP == null ? null : IPAddress.Parse(record.IP), record.Alias));
            collector.Hosts.SetTargetHost(collector.Hosts.GetHostByHostID(file.TargetHostID));

            CachedEntry[] routes = file.Routes.Select(hostIDs =>
            {
                RouteHosts hops = new RouteHosts();
                for (int slot = 1; slot <= hostIDs.Length; slot++)
                    hops.Add((ushort)slot, collector.Hosts.GetHostByHostID(hostIDs[slot - 1]) ?? collector.Hosts.EmptyHost);
                return collector.SampleSet.SampleStore.GetOrAdd(new CachedEntry { Hops = hops, Hash = hops.GetHash() }, out _);
            }).ToArray();

            List<SampleRecord> samples = file.Samples;
            if (maxSamples > 0 && samples.Count > maxSamples)
                samples = samples.GetRange(samples.Count - maxSamples, maxSamples);
            using (collector.SampleSet.BeginOperation(Messages2.AddSampleSet()))
            {
                for (int i = 0; i < samples.Count; i++)
                {
                    progress?.CancelTokenSource.Token.ThrowIfCancellationRequested();
                    SampleRecord record = samples[i];
                    TimedEntry sample = new TimedEntry(record.StartsTrace, record.Time, record.Duration, routes[record.Route]) { IsPinned = true };
                    for (int slot = 1; slot <= record.Latencies.Length; slot++)
                        sample.Hosts[(ushort)slot] = record.Latencies[slot - 1];
                    collector.SampleSet.Timeline.TryInsert(sample);
                    if (i % 1000 == 999)
                        progress?.UpdateProgress(100f * (i + 1) / samples.Count, Messages2.LoadingSampleSets());
                }
            }
            progress?.UpdateProgress(100f, Messages2.LoadingSampleSets());

            foreach (CommentRecord comment in file.Comments)
                collector.UpdateComment(new Comment(comment.Date, comment.Text), CommentAction.Create);
        }

        private class SessionFile
        {
            public string ExportKey;
            public DateTime SavedAt;
            public string TimeZone;
            public TimeSpan UtcOffset;
            public string Target;
            public int TargetHostID;
            public TimeSpan TraceInterval;
            public string ConfigurationID;
            public DateTime FirstStartedAt;
            public List<HostRecord> Hosts = new List<HostRecord>();
            public List<int[]> Routes = new List<int[]>();
            public List<SampleRecord> Samples = new List<SampleRecord>();
            public List<CommentRecord> Comments = new List<CommentRecord>();
        }

        private class HostRecord
        {
            public int ID;
            public string IP;
            public string Name;
            public string Alias;
        }

        private class SampleRecord
        {
            public DateTime Time;
            public TimeSpan Duration;
            public bool StartsTrace;
            public int Route;
            public float[] Latencies;
        }

        private class CommentRecord
        {
            public DateTime Date;
            public string Text;
        }
    }
}
