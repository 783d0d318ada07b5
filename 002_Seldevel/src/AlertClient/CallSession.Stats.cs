using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using aka;
using Annotations;
using Caching;
using ErrorReporting;
using Seldevel.Model;

namespace AlertClient
{
	public partial class CallSession
	{
		#region Statistics

		/// <summary>
		/// The statistics of the hosts of the route at the end of the range, over the range.
		/// </summary>
		public IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
		{
			int[] route = GetSampleAt(endDatime)?.Entry.Hops.GetHostIDs() ?? new int[0];
			IRouteHostStats stats = GetTraceStatsByHostIDs(route.Distinct().ToArray(), startDatime, endDatime, StatDefIDs);
			stats.RouteHosts = route;
			return stats;
		}

		public IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
		{
			EnsureSampleRangeLoaded(startDatime, endDatime, 0, -1);
			List<TimedEntry> samples = GetSamples(startDatime, endDatime);
			CachedEntry route = GetSampleAt(endDatime)?.Entry;
			IRouteHostStat[] stats = hostIDs.Select(Hosts.GetHostByHostID).Where(host => host != null).Select(host =>
			{
				StatsHolder holder = new StatsHolder { HostID = host.HostID, RangeStart = startDatime, RangeEnd = endDatime };
				ushort hop = 0;
				route?.TryGetSlot(host.HostID, out hop);
				HopStatistics measured = HopStatistics.Measure(samples, host);
				foreach (HostStatDef definition in HostStatDef.All.Where(d => StatDefIDs == null || StatDefIDs.Contains(d.StatDefID)))
				{
					object value = GetStatValue(definition.Name, host, hop, measured);
					if (value != null)
						holder.SetValue(definition, value);
				}
				return (IRouteHostStat)holder;
			}).ToArray();
			return new RouteHostStats { Stats = stats };
		}

		private object GetStatValue(string name, NetworkHost host, int hop, HopStatistics measured)
		{
			switch (name)
			{
				case HostStatDef.HopName: return hop;
				case StatDefinitionList.LabelName: return host.GetLabel();
				case StatDefinitionList.DescriptionName: return host.FullDisplayName;
				case StatDefinitionList.StatusName: return status;
				case StatDefinitionList.SentName: return measured.Sent;
				case StatDefinitionList.LostName: return measured.Lost;
				case StatDefinitionList.MinName: return measured.Minimum;
				case StatDefinitionList.MaxName:
				case StatDefinitionList.PeakName: return measured.Maximum;
				case StatDefinitionList.AvgName: return measured.Average;
				case HostStatDef.CurrentName: return measured.Current;
				case StatDefinitionList.JitterName: return measured.Jitter;
				default: return null;
			}
		}

		public IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter, bool allowLowResolution = false)
		{
			return DataPointBucketing.GetBuckets(this, SampleSet, hostID, startTime, endTime, ticksPerPoint, includeJitter);
		}

		public IDataPointBuckets GetDataPointBucketsAtSize(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter)
		{
			return DataPointBucketing.GetBuckets(this, SampleSet, hostID, startTime, endTime, ticksPerPoint, includeJitter);
		}

		public IList<IQualityEventPS> FindBelowQualityEvents(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, float belowThreshold)
		{
			DegradedPeriodTracker tracker = new DegradedPeriodTracker(qualityPS, belowThreshold);
			tracker.Evaluate(this, SampleSet, hostId, startTime, endTime);
			return tracker.ComputeScore;
		}

		public IQualityEventPS FindBestQualityEvent(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS)
		{
			WorstEventRecorder recorder = new WorstEventRecorder(qualityPS);
			recorder.Evaluate(this, SampleSet, hostId, startTime, endTime);
			return recorder.WorstEvent;
		}

		public IQualityEventPS FindWorstQualityEvent(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS, float bestQualityScore)
		{
			LowScoreEventRecorder recorder = new LowScoreEventRecorder(bestQualityScore, qualityPS);
			recorder.Evaluate(this, SampleSet, hostId, startTime, endTime);
			return recorder.LowestEvent;
		}

		public IList<IQualityTransitionPS> FindQualityTransitions(int hostId, DateTime startTime, DateTime endTime, IQualityDefPS qualityPS)
		{
			QualityTransitionTracker tracker = new QualityTransitionTracker(qualityPS);
			tracker.Evaluate(this, SampleSet, hostId, startTime, endTime);
			return tracker.ComputeScore;
		}

		#endregion

		#region Exports

		/// <summary>
		/// The sample sets of the focus range (ticks, 0 for open) as CSV: a line per hop of each sample set, or (wide) a line per
		/// sample set with a column per host.
		/// </summary>
		public string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd)
		{
			List<TimedEntry> samples = GetSamples(focusDateStart > 0 ? new DateTime(focusDateStart, DateTimeKind.Utc) : DateTime.MinValue,
				focusDateEnd > 0 ? new DateTime(focusDateEnd, DateTimeKind.Utc) : DateTime.MaxValue);
			string format = string.IsNullOrEmpty(dateFormat) ? "u" : dateFormat;
			StringBuilder csv = new StringBuilder();
			if (wideFormat)
			{
				NetworkHost[] hosts = samples.SelectMany(sample => sample.Entry.Hops.Values).Where(host => host != Hosts.EmptyHost).Distinct().ToArray();
				csv.AppendLine(string.Join(",", new[] { Messages2.CsvDateTime() }.Concat(hosts.Select(host => CsvText(host.FullDisplayName)))));
				foreach (TimedEntry sample in samples)
					csv.AppendLine(string.Join(",", new[] { sample.Timestamp.ToString(format, CultureInfo.InvariantCulture) }.Concat(hosts.Select(host => LatencyText(sample, host)))));
			}
			else
			{
				csv.AppendLine(Messages2.CsvNarrowHeader());
				foreach (TimedEntry sample in samples)
					foreach (KeyValuePair<ushort, NetworkHost> hop in sample.Entry.Hops)
						csv.AppendLine(string.Join(",", sample.Timestamp.ToString(format, CultureInfo.InvariantCulture), hop.Key, hop.Value.IPAddress, CsvText(hop.Value.HostName), LatencyText(sample, hop.Value)));
			}
			return csv.ToString();
		}

		private static string CsvText(string text)
		{
			text = text ?? string.Empty;
			return text.IndexOfAny(new[] { ',', '"' }) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
		}

		// A latency in ms, "*" for a lost probe, empty when the host is not in the sample set.
		private static string LatencyText(TimedEntry sample, NetworkHost host)
		{
			if (!sample.TryGetScore(host, out float latency) || (FloatComparer.IsMissing(latency) && !FloatComparer.IsLoss(latency)))
				return string.Empty;
			return FloatComparer.IsLoss(latency) ? Messages2.LostProbe() : latency.ToString("0.###", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The route's hop statistics over the range as text (for alert messages), and the previous route's hosts when given.
		/// </summary>
		public string GetTextHistoryData(DateTime start, DateTime end, int[] previousRouteHosts)
		{
			List<string[]> rows = GetHistoryRows(start, end, previousRouteHosts);
			int[] widths = Enumerable.Range(0, rows[0].Length).Select(column => rows.Where(row => row.Length == rows[0].Length).Max(row => row[column].Length)).ToArray();
			return string.Join(Environment.NewLine, rows.Select(row => string.Join(Messages2.Hj(), row.Select((cell, column) => column == row.Length - 1 ? cell : cell.PadLeft(widths[column]))).TrimEnd()));
		}

		public string GetHtmlHistoryData(DateTime start, DateTime end, int[] previousRouteHosts)
		{
			List<string[]> rows = GetHistoryRows(start, end, previousRouteHosts);
			return "<table>" + string.Concat(rows.Select(row => "<tr>" + string.Concat(row.Select(cell => "<td>" + WebUtility.HtmlEncode(cell) + "</td>")) + "</tr>")) + "</table>";
		}

		private List<string[]> GetHistoryRows(DateTime start, DateTime end, int[] previousRouteHosts)
		{
			List<TimedEntry> samples = GetSamples(start, end);
			List<string[]> rows = new List<string[]> { new[] { Messages2.BS(), Messages2.Bs(), Messages2.BT(), Messages2.Bt(), Messages2.Bu(), Messages2.BV() } };
			CachedEntry route = GetSampleAt(end)?.Entry;
			foreach (KeyValuePair<ushort, NetworkHost> hop in route?.Hops ?? new RouteHosts())
			{
				HopStatistics measured = HopStatistics.Measure(samples, hop.Value);
				rows.Add(new[] { hop.Key.ToString(), measured.Sent.ToString(), measured.Sent == 0 ? "0" : Math.Round(100.0 * measured.Lost / measured.Sent).ToString(),
					float.IsNaN(measured.Average) ? Messages2.aJ() : measured.Average.ToString("0"), float.IsNaN(measured.Maximum) ? Messages2.aJ() : measured.Maximum.ToString("0"),
					hop.Value.FullDisplayName });
			}
			if (previousRouteHosts != null && previousRouteHosts.Length > 0)
			{
				rows.Add(new[] { Messages2.PreviousRoute() });
				rows.AddRange(previousRouteHosts.Select((id, index) => new[] { (index + 1).ToString(), Hosts.GetHostByHostID(id)?.FullDisplayName ?? Messages2.aJ() }));
			}
			return rows;
		}

		#endregion

		/// <summary>
		/// The sample sets in memory within the range.
		/// </summary>
		private List<TimedEntry> GetSamples(DateTime start, DateTime end)
		{
			using (SampleSet.BeginOperation(Messages2.ReadSampleSets()))
			{
				SampleSet.Timeline.FindRange(start, end, out int first, out int last);
				return first < 0 || last < first ? new List<TimedEntry>() : SampleSet.Timeline.GetRange(first, last - first + 1).ToList();
			}
		}

		/// <summary>
		/// The last sample set taken at or before the time.
		/// </summary>
		private TimedEntry GetSampleAt(DateTime time)
		{
			using (SampleSet.BeginOperation(Messages2.ReadSampleSets()))
			{
				int index = SampleSet.Timeline.IndexOf(time);
				if (index < 0)
					index = ~index - 1;
				return index < 0 ? null : SampleSet.Timeline.Values[index];
			}
		}

		/// <summary>
		/// Sent, lost, latencies and jitter of one host over sample sets.
		/// </summary>
		private class HopStatistics
		{
			public int Sent;
			public int Lost;
			public float Minimum = float.NaN;
			public float Maximum = float.NaN;
			public float Average = float.NaN;
			public float Current = float.NaN;
			public float Jitter = float.NaN;

			public static HopStatistics Measure(IEnumerable<TimedEntry> samples, NetworkHost host)
			{
				HopStatistics measured = new HopStatistics();
				float total = 0, jitterTotal = 0, previous = FloatComparer.Missing;
				int jitterCount = 0;
				foreach (TimedEntry sample in samples)
				{
					if (!sample.TryGetScore(host, out float latency) || (FloatComparer.IsMissing(latency) && !FloatComparer.IsLoss(latency)))
						continue;
					measured.Sent++;
					measured.Current = FloatComparer.IsLoss(latency) ? float.NaN : latency;
					if (FloatComparer.IsLoss(latency))
					{
						measured.Lost++;
						previous = latency;
						continue;
					}
					if (previous >= 0)
					{
						jitterTotal += Math.Abs(latency - previous);
						jitterCount++;
					}
					previous = latency;
					total += latency;
					measured.Minimum = float.IsNaN(measured.Minimum) ? latency : Math.Min(measured.Minimum, latency);
					measured.Maximum = float.IsNaN(measured.Maximum) ? latency : Math.Max(measured.Maximum, latency);
				}
				int received = measured.Sent - measured.Lost;
				if (received > 0)
					measured.Average = total / received;
				if (jitterCount > 0)
					measured.Jitter = jitterTotal / jitterCount;
				return measured;
			}
		}
	}
}
