using System;
using App.Metrics;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Utils;

namespace AlertClient
{
	/// <summary>
	/// Aggregates a collector's sample sets, per host, into buckets of the aggregation size, from where the last report
	/// ended up to the last whole bucket before the time given; a session kept locally hands them to its session storage's
	/// trace controller.
	/// </summary>
	public class ReportingModule
	{
		private readonly CallSession collector;
		private readonly object reportLock = new object();
		private DateTime reportedTo;

		public ReportingModule(CallSession collector)
		{
			this.collector = collector;
		}

		/// <summary>
		/// The trace controller of the session storage; null while the session has none.
		/// </summary>
		public ITraceController Controller { get; set; }

		public void ReportData(string sessionID, DateTime toTime, TimeSpan bucketSize, SessionPersistenceMode persistenceMode, CollectorMode collectorMode, Func<ISessionSnapshot> snapshot)
		{
			if (persistenceMode != SessionPersistenceMode.PersistLocally || Controller == null)
				return;
			lock (reportLock)
			{
				DateTime from = reportedTo != default(DateTime) ? reportedTo : (snapshot?.Invoke()?.StartTime ?? collector.GetDataTemporals().Start).FloorToWholePeriod(bucketSize.Ticks);
				DateTime end = toTime.FloorToWholePeriod(bucketSize.Ticks);
				if (end <= from)
					return;
				foreach (int hostID in collector.GetHostIDs())
				{
					// Buckets are numbered back from the end; the loaded range reaches into the buckets on either side.
					foreach (IDataPointBucket bucket in collector.GetDataPointBuckets(hostID, from, end, bucketSize.Ticks, true).Points)
					{
						DateTime start = end.AddTicks(-bucket.UnitNumber * bucketSize.Ticks);
						if (bucket.UnitNumber > 0 && start >= from)
							Controller.AddTraceSummary(new TraceSummary { SessionID = sessionID, HostID = hostID, Start = start, Bucket = bucket });
					}
				}
				reportedTo = end;
			}
		}
	}
}
