using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.Model;
using ErrorReporting;
using aka;

namespace Events
{
	/// <summary>
    /// A single traceroute session.
    /// </summary>
    public class RouteTraceMonitor
    {
        #region TraceRequest
        /// <summary>
        /// A queued request for updated trace statistics.
        /// </summary>
        public class TraceRequest
        {
            /// <summary>
            /// The time associated with the request.
            /// </summary>
            public DateTime Time { get; set; }
            /// <summary>
            /// An array of HostIDs in the request.
            /// </summary>
            /// <remarks>
            /// If not <c>null</c>, this is used as the route hosts
            /// when the returned statistics carry none.
            /// </remarks>
            public int[] HostIds { get; set; }
            /// <summary>
            /// Creates a new instance of the class.
            /// </summary>
            public TraceRequest()
            {
            }
        }

        #endregion
        #region Fields
        internal TimeSpan interval = TimeSpan.FromMilliseconds(50);
        private CancellationTokenSource refreshCancellation = new CancellationTokenSource();
        /// <summary>
        /// Requests are keyed by host ID, so a second request for the same host replaces the first.
        /// Key -1 is reserved for a full refresh.
        /// </summary>
        private ConcurrentDictionary<int, TraceRequest> pendingRequests = new ConcurrentDictionary<int, TraceRequest>(2, 200);
        private List<RouteHostEntry> hops = new List<RouteHostEntry>();
        private object hopsLock = new object();
        private float latencyScale = 1.0f;
        public static float Epsilon = 1f / 200f;
        private AutoResetEvent refreshSignal = new AutoResetEvent(true);
        private CancellationTokenSource monitorCancellation;
        private ColumnDefList hostSource;
        private SessionBase session;
        private ICollector collector;
        private bool isIdle;
        private bool isRunning;
        private Func<IHost> hostLookup;
        private Func<IHost, bool> hostFilter;
        private HostIndexHandler hopUpdated;
        private SampleBatchHandler statsChanged;
        private Action<Exception> errorRaised;
        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the time window of the associated session.
        /// </summary>
        /// <value>The time window.</value>
        public TimeWindow Window => session.Timer;

        /// <summary>
        /// Gets or sets the wait between refreshes while the time window is not live. [Default: 50 ms.]
        /// </summary>
        /// <value>The wait between refreshes.</value>
        public TimeSpan Interval
        {
            get
            {
                return interval;
            }

            set
            {
                interval = value;
            }
        }

        /// <summary>
        /// Gets the settings used to request trace statistics.
        /// </summary>
        /// <value>The settings.</value>
        public ColumnDefList HostSource
        {
            get
            {
                return hostSource;
            }

            private set
            {
                hostSource = value;
            }
        }

		/// <summary>
		/// Gets or sets a function that returns the reference <see cref="IHost"/>
		/// of the route.
		/// </summary>
		public Func<IHost> HostLookup
        {
            get
            {
                return hostLookup;
            }

            set
            {
                hostLookup = value;
            }
        }

        /// <summary>
        /// Gets or sets a function applied to each hop's host when its display state is refreshed.
        /// </summary>
        public Func<IHost, bool> HostFilter
        {
            get
            {
                return hostFilter;
            }

            set
            {
                hostFilter = value;
            }
        }

        /// <summary>
        /// Occurs when a single host sample in the session has changed.
        /// </summary>
        public event HostIndexHandler HopUpdated
        {
            // Lock-free subscribe: the swap is retried until no other thread replaced the delegate
            // between the read and the CompareExchange, so concurrent subscriptions are not lost.
            add
            {
                HostIndexHandler initialValue = hopUpdated;
                HostIndexHandler value2;
                do
                {
                    value2 = initialValue;
                    HostIndexHandler value3 = (HostIndexHandler)System.Delegate.Combine(value2, value);
                    initialValue = System.Threading.Interlocked.CompareExchange(ref hopUpdated, value3, value2);
                }
                while (initialValue != value2);
            }
            // This removes in the same retry loop as add, so a concurrent add or remove is not
            // overwritten.
            remove
            {
                HostIndexHandler initialValue = hopUpdated;
                HostIndexHandler value2;
                do
                {
                    value2 = initialValue;
                    HostIndexHandler value3 = (HostIndexHandler)System.Delegate.Remove(value2, value);
                    initialValue = System.Threading.Interlocked.CompareExchange(ref hopUpdated, value3, value2);
                }
                while (initialValue != value2);
            }
        }

        /// <summary>
        /// Occurs when traceroute data has been analyzed and the visible UI can be updated.
        /// </summary>
        public event SampleBatchHandler StatsChanged
        {
            add
            {
                SampleBatchHandler initialValue = statsChanged;
                SampleBatchHandler value2;
                do
                {
                    value2 = initialValue;
                    SampleBatchHandler value3 = (SampleBatchHandler)System.Delegate.Combine(value2, value);
                    initialValue = System.Threading.Interlocked.CompareExchange(ref statsChanged, value3, value2);
                }
                while (initialValue != value2);
            }
            remove
            {
                SampleBatchHandler initialValue = statsChanged;
                SampleBatchHandler value2;
                do
                {
                    value2 = initialValue;
                    SampleBatchHandler value3 = (SampleBatchHandler)System.Delegate.Remove(value2, value);
                    initialValue = System.Threading.Interlocked.CompareExchange(ref statsChanged, value3, value2);
                }
                while (initialValue != value2);
            }
        }

        /// <summary>
        /// Occurs when an exception occurred in the monitoring loop.
        /// </summary>
        public event Action<Exception> ErrorRaised
        {
            add
            {
                Action<Exception> initialValue = errorRaised;
                Action<Exception> value2;
                do
                {
                    value2 = initialValue;
                    Action<Exception> value3 = (Action<Exception>)System.Delegate.Combine(value2, value);
                    initialValue = System.Threading.Interlocked.CompareExchange(ref errorRaised, value3, value2);
                }
                while (initialValue != value2);
            }
            remove
            {
                Action<Exception> initialValue = errorRaised;
                Action<Exception> value2;
                do
                {
                    value2 = initialValue;
                    Action<Exception> value3 = (Action<Exception>)System.Delegate.Remove(value2, value);
                    initialValue = System.Threading.Interlocked.CompareExchange(ref errorRaised, value3, value2);
                }
                while (initialValue != value2);
            }
        }

        /// <summary>
        /// Gets the settings for the associated display control.
        /// </summary>
        /// <value>The settings.</value>
        public DisplaySettings Display => session.Display;

        /// <summary>
        /// Gets the number of hops in the ledger.
        /// </summary>
        /// <value>The hop count.</value>
        public int HopCount => hops.Count;

        /// <summary>
        /// Gets the sample time used to scale latencies.
        /// </summary>
        /// <value>The configured scale if set, otherwise the largest peak latency.</value>
        public float SampleScale
        {
            get
            {
                // A positive configured scale wins. Zero or negative falls back to the peak
                // latency computed from the hops.
                if (Display.ScaleSampleTimesMS > 0)
                {
                    return Display.ScaleSampleTimesMS;
                }

                return latencyScale;
            }
        }

        /// <summary>
        /// Gets a value indicating whether no hop has sent anything yet.
        /// </summary>
        /// <value><c>true</c> if idle; otherwise, <c>false</c>.</value>
        public bool IsIdle
        {
            get
            {
                return isIdle;
            }
        }


        #endregion
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RouteTraceMonitor"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <param name="hostSource">The settings used to request statistics.</param>
        /// <param name="items">The initial hops.</param>
        /// <param name="scaleSampleTimeInMS">The scale sample time in ms.</param>
        public RouteTraceMonitor(SessionBase session, ColumnDefList hostSource, IEnumerable<RouteHostEntry> items = null, float scaleSampleTimeInMS = 1)
        {
            // This value holds only until the first recompute replaces it with the largest peak
            // latency.
            latencyScale = scaleSampleTimeInMS;
            this.session = session;
            HostSource = hostSource;
            if (items != null)
            {
                // The sequence is copied into a new list, so later changes to the source sequence
                // do not reach the ledger.
                hops = items.ToList();
            }
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Starts the monitoring loop if it is not already running.
        /// </summary>
        public void Start()
        {
            if (!isRunning)
            {
                isRunning = true;
                // Each start gets its own cancellation source. It must be assigned before StartNew
                // because ThreadStart reads the field.
                monitorCancellation = new CancellationTokenSource();
                Task.Factory.StartNew(ThreadStart, TaskCreationOptions.LongRunning);
            }
        }

        /// <summary>
        /// Stop the monitoring loop.
        /// </summary>
        public void Stop()
        {
            // Stop does not set refreshSignal, so a loop blocked in WaitOne keeps waiting until
            // another request is queued or Shutdown is called.
            isRunning = false;
            monitorCancellation?.Cancel();
            monitorCancellation = null;
        }

        /// <summary>
        /// Associate the collector to the session.
        /// </summary>
        /// <param name="collector">The collector.</param>
        public void SetCollector(ICollector collector)
        {
            this.collector = collector;
        }

		/// <summary>
		/// Gets a value indicating whether the last hop is the host returned by <see cref="HostLookup"/>.
		/// </summary>
		/// <value><c>true</c> if the last hop is that host; otherwise, <c>false</c>.</value>
		public bool IsLastHostCurrent
        {
            get
            {
                if (HopCount > 0)
                {
                    // Hosts are compared by reference. When HostLookup is null, the comparison is
                    // against null.
                    return hops.Last().Host == HostLookup?.Invoke();
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the hops.
        /// </summary>
        public List<RouteHostEntry> GetHops()
        {
            // This returns the live list rather than a copy, so it reflects later ApplyStats
            // changes.
            return hops;
        }

        /// <summary>
        /// Creates the report.
        /// </summary>
        /// <param name="tableData">Contains the header table to output.</param>
        /// <returns>System.String with table data.</returns>
        public string BuildReport(List<List<string>> tableData = null)
        {
            List<string> output = new List<string>();

            // The default header calls HostLookup directly, so it must be set when no table is
            // passed.
            if (tableData == null)
            {
                tableData = new List<List<string>>
                {
                    new List<string> {Messages2.Bq(), HostLookup().PreferredName},
                    new List<string> {Messages2.BR(), HostLookup().IPAddress.ToString()},
                    new List<string> {Messages2.Br()}
                };

                var startTime = Window.ResolvedStart;
                startTime = startTime.ToLocalTime();
                var endTime = Window.ResolvedEnd;
                endTime = endTime.ToLocalTime();

                tableData[2].Add(startTime.ToString(Messages2.aH()) + Messages2.ah() + endTime.ToString(Messages2.aH()));
            }

            // Every header row needs at least two cells, because s[0] sets the label width and
            // s[1] is appended after it.
            int largestCell = tableData.Max(s => s[0].Length);

            output.AddRange(tableData.Select(s => s[0].PadLeft(largestCell) + Messages2.af() + s[1]));

            output.Add(String.Empty);

            var isLocal = session is Annotations.LocalContext;

            var labelTable = new List<string>();

            // The hop index column is added only for non-local sessions, and BuildRows uses the
            // same flag, so labels and cells line up.
            if (!isLocal)
            {
                labelTable.Add(Messages2.BS());
            }

            labelTable.AddRange(new List<string>
            {
                Messages2.Bs(),
                Messages2.BT(),
                Messages2.Bt(),
                Messages2.BU(),
                Messages2.Bu(),
                Messages2.BV(),
            });

            tableData = new List<List<string>> { labelTable };
            tableData.AddRange(BuildRows(isLocal));

            var rows = tableData;
            // Each column is as wide as its longest cell, including the label. Every row must have
            // as many cells as the label row.
            IEnumerable<int> columnWidths = rows[0].Select((s, column) => rows.Max(row => row[column].Length));
            output.AddRange(rows.Select(row => String.Join(Messages2.Hj(),
                row.Select((cell, column) => column >= row.Count - 1 ? cell : cell.PadLeft(columnWidths.ElementAt(column)))).TrimEnd()));

            return string.Join(Environment.NewLine, output);
        }

        private List<List<string>> BuildRows(bool isLocal)
        {
            List<List<string>> rows = new List<List<string>>();
            foreach (RouteHostEntry hop in hops)
            {
                List<string> row = new List<string>();
                if (!isLocal)
                {
                    row.Add(hop.Index.ToString());
                }

                row.AddRange(new List<string>
                {
                    hop.Sent.ToString(),
                    Math.Round((double)hop.LossPercent).ToString(),
                    float.IsNaN(hop.AverageLatency) ? Messages2.aj() : hop.AverageLatency.ToString(Messages2.HK()),
                    float.IsNaN(hop.PeakLatency) ? Messages2.aj() : hop.PeakLatency.ToString(Messages2.HK()),
                    float.IsNaN(hop.MaxLatency) ? Messages2.aj() : hop.MaxLatency.ToString(Messages2.HK()),
                    string.Format(Messages2.Hk(), hop.Host.PreferredName, FileWatch.AddressComparer.ToText(hop.Host.IPAddress)),
                });
                rows.Add(row);
            }

            return rows;
        }

        /// <summary>
        /// Add or remove hops when the route hosts change, and update the hop statistics.
        /// </summary>
        public void ApplyStats(IRouteHostStats stats)
        {
            // Null or empty stats return before any hop is added or removed, even when RouteHosts
            // is set.
            if (stats.Stats == null || stats.Stats.Length == 0)
            {
                return;
            }

            Dictionary<int, RouteHostEntry> changed = new Dictionary<int, RouteHostEntry>();
            lock (hopsLock)
            {
                if (stats.RouteHosts != null)
                {
                    // Route hosts are applied first so that the statistics loop below walks the
                    // resized list. ActiveHops may also record changed positions.
                    ActiveHops(stats.RouteHosts, changed);
                }

                for (int index = 0; index < hops.Count; index++)
                {
                    RouteHostEntry hop = hops[index];
                    // The lookup is linear per hop, and when several stats share a HostID the
                    // first one wins.
                    IRouteHostStat hopStat = stats.Stats.FirstOrDefault(m => hop.Host.HostID == m.HostID);
                    if (hopStat != null && hop.UpdateFrom(hopStat))
                    {
                        changed[index] = hop;
                    }
                }

                SessionSamplesCalculateData(changed);
            }

            // The event is raised outside hopsLock. The changed keys are 0-based list positions,
            // and the raw peak-based scale is passed rather than SampleScale.
            if (statsChanged != null)
            {
                if (changed.Count > 0)
                {
                    statsChanged(HopCount, changed, latencyScale, isIdle);
                }
            }
        }

        /// <summary>
        /// Recomputes the shared scale and idle state, then re-derives every hop's display values.
        /// maxPing starts at 0 and NaN fails the comparison, so peaks of 12, NaN and 30 give 30. An
        /// empty or all-NaN ledger gives 0. Idle stays true only when no hop has sent anything,
        /// including when there are no hops.
        /// </summary>
        private void SessionSamplesCalculateData(Dictionary<int, RouteHostEntry> changed)
        {
            var maxPing = 0.0f;
            var idle = true;
            foreach (var item in hops)
            {
                if (item.PeakLatency > maxPing)
                {
                    maxPing = item.PeakLatency;
                }

                if (item.Sent > 0)
                {
                    idle = false;
                }
            }

            latencyScale = maxPing;
            isIdle = idle;

            for (int j = 0; j < HopCount; j++)
            {
                RouteHostEntry tc = hops[j];

                // This is the nearest earlier hop that has a numeric max latency and at least one
                // reply, with the distance counted in hops. For example, at j = 3 with hop 1
                // qualifying, the sample is HopSample(2, hops[1].MaxLatency).
                HopSample nearestValidGood = null;
                for (int k = j - 1; k >= 0; k--)
                {
                    if (!float.IsNaN(hops[k].MaxLatency) && hops[k].Received > 0)
                    {
                        nearestValidGood = new HopSample(j - k, hops[k].MaxLatency);
                        break;
                    }
                }

                HopSample nearestValidBad = null;
                for (int k = j + 1; k < HopCount; k++)
                {
                    if (!float.IsNaN(hops[k].MaxLatency) && hops[k].Received > 0)
                    {
                        nearestValidBad = new HopSample(k - j, hops[k].MaxLatency);
                        break;
                    }
                }

                // Every setter runs and then ORs its result into modified, so no update is skipped
                // by short-circuiting.
                bool modified = tc.SetMeasures(nearestValidGood, nearestValidBad);

                if (tc.SetLatency(SampleScale))
                {
                    modified = true;
                }

                if (tc.SetActive(idle))
                {
                    modified = true;
                }

                // HostFilter is invoked without a null check, so it must be assigned before any
                // statistics are applied.
                if (tc.SetVisible(HostFilter(tc.Host)))
                {
                    modified = true;
                }
                if (modified)
                {
                    changed[j] = tc;
                }
            }
        }

		/// <summary>
		/// The host array defines the route length. Trailing hops beyond it are dropped, and
		/// missing hops are appended, so hops ends up with exactly hosts.Length entries.
		/// </summary>
		private void ActiveHops(int[] hostsAtHop, Dictionary<int, RouteHostEntry> changed)
		{
			IHost[] hosts = collector.GetHosts(hostsAtHop);
			int count = hosts.Length;
			while (HopCount > count)
			{
				hops.RemoveAt(HopCount - 1);
			}

			while (HopCount < count)
			{
				int index = HopCount;
				// Hop numbers are 1-based, while list positions are 0-based.
				RouteHostEntry entry = new RouteHostEntry(index + 1);
				entry.Reset();

				hops.Add(entry);
			}

			// HostLookup must be set here. Hosts are matched by reference to mark the hop that is
			// the reference host.
			IHost referenceHost = HostLookup();

			for (ushort index = 0; index < HopCount; index++)
			{
				RouteHostEntry entry = hops[index];
				IHost host = hosts[index];
				entry.Collector = collector;

				if (entry.Update(index + 1, host == referenceHost, host))
				{
					changed[index] = entry;
				}
			}

			// This uses the scale and idle state left by the previous recompute, and the setters'
			// results are not recorded here.
			foreach (RouteHostEntry entry in hops)
			{
				entry.SetLatency(SampleScale);
				entry.SetActive(isIdle);
			}
		}

		/// <summary>
		/// Notifies listeners that the hop with the given host ID changed.
		/// </summary>
		public void NotifyHostState(int hostID, bool isResolveRequested)
        {
            // Only the first hop with a matching host ID is reported.
            Dictionary<int, RouteHostEntry> dict = null;
            lock (hopsLock)
            {
                for (int i = 0; i < hops.Count; i++)
                {
                    if (hops[i].Host.HostID == hostID)
                    {
                        dict = new Dictionary<int, RouteHostEntry> { { i, hops[i] } };
                        break;
                    }
                }
            }

            if (dict != null)
            {
                if (statsChanged != null)
                {
                    statsChanged(HopCount, dict, latencyScale, isIdle);
                }
            }
        }

        /// <summary>
        /// Used by collector when it receives a name for a host.
        /// </summary>
        /// <param name="hostID">The host ID.</param>
        /// <param name="preferredName">The preferred name.</param>
        /// <param name="expectedName">The expected name.</param>
        public void NotifyHostMatch(int hostID, string preferredName, string expectedName)
        {
            Dictionary<int, RouteHostEntry> dict = null;
            lock (hopsLock)
            {
                for (int i = 0; i < hops.Count; i++)
                {
                    // SetNames runs on matching hops until one reports a change, and only that hop
                    // is reported.
                    if (hops[i].Host.HostID == hostID && hops[i].SetNames(preferredName, expectedName))
                    {
						dict = new Dictionary<int, RouteHostEntry> { { i, hops[i] } };
                        break;
                    }
                }
            }

            if (dict != null)
            {
                if (statsChanged != null)
                {
                    statsChanged(HopCount, dict, latencyScale, isIdle);
                }
            }
        }

        /// <summary>
        /// Reports a setting for a host.
        /// </summary>
        /// <param name="hostID">The host ID.</param>
        /// <param name="LocalUISetting">The setting.</param>
        public void ReportHopIndex(int hostID, int LocalUISetting)
        {
        }

        /// <summary>
        /// Re-applies <see cref="HostFilter"/> to every hop and notifies listeners of changes.
        /// </summary>
        public void NotifyFiltered()
        {
            Dictionary<int, RouteHostEntry> dict = new Dictionary<int, RouteHostEntry>();
            List<RouteHostEntry> ledger;
            lock (hopsLock)
            {
                // So we don't hold the lock while doing property get.
                ledger = hops.ToList();
            }

            for (int i = 0; i < ledger.Count; i++)
            {
                RouteHostEntry qi = ledger[i];
                if (qi.SetVisible(HostFilter(qi.Host)))
                {
                    dict.Add(i, qi);
                }
            }

            if (dict.Count > 0)
            {
                if (statsChanged != null)
                {
                    statsChanged(HopCount, dict, latencyScale, isIdle);
                }
            }
        }

        /// <summary>
        /// Inform listeners that a single hop changed,
        /// so the UI doesn't have to wait for the next large update period.
        /// </summary>
        /// <param name="hostIndex">Index of the host to update.</param>
        public void RaiseHopUpdated(int hostIndex)
        {
            // Handlers receive the 1-based hop number.
            hopUpdated(hops[hostIndex].Host, hostIndex + 1);
        }

        /// <summary>
        /// Lookup the hop number of a host.
        /// </summary>
        /// <param name="host">Host in question.</param>
        /// <returns>Hop number, 0 if not found.</returns>
        public int GetHopIndex(IHost host)
        {
            foreach (RouteHostEntry k in hops)
            {
                if (k.Host == host)
                {
                    // This is the hop's own 1-based number, which is why 0 can mean not found.
                    return k.Index;
                }
            }

            return 0;
        }

        /// <summary>
        /// Queues a statistics request for one host.
        /// </summary>
        public void QueueTrace(int hostID, DateTime time, int [] hostIds)
        {
            // A newer request for the same host overwrites the pending one, and the signal wakes
            // the monitoring loop.
            pendingRequests[hostID] = new TraceRequest { Time = time, HostIds = hostIds };
            refreshSignal.Set();
        }

        /// <summary>
        /// Clears queued requests and queues a full refresh.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        public void QueueRefresh(DateTime startTime)
        {
            // Clearing first drops incremental requests that the full refresh makes redundant.
            pendingRequests.Clear();
            pendingRequests[-1] = new TraceRequest { Time = startTime };
            refreshSignal.Set();
		}

        /// <summary>
        /// Queues a full refresh and processes it immediately.
        /// </summary>
        public void Refresh(DateTime startTime)
        {
            QueueRefresh(startTime);
            // This runs on the calling thread with refreshCancellation, not with the loop's token.
            RequestRefresh();
        }

        /// <summary>
        /// Processes the queued requests.
        /// </summary>
        public void RequestRefresh()
        {
            MonitorSessionActivity(refreshCancellation.Token);
        }

        /// <summary>
        /// Fetches statistics for the queued requests from the collector and applies them.
        /// </summary>
        /// <param name="cancellationToken">Cancels applying the fetched statistics.</param>
        private void MonitorSessionActivity(CancellationToken cancellationToken)
        {
            if (collector == null)
            {
                return;
            }

            DateTime timeTraceEnded;
            DateTime traceBeganTime;
            List<int> incrementalUpdateList = new List<int>();

            // This works from a snapshot. Requests queued while processing stay in the dictionary
            // for the next pass, and TryRemove skips any entry already taken by another caller.
            KeyValuePair<int, TraceRequest>[] array = pendingRequests.ToArray();
            DateTime latestStartTime = DateTime.MinValue;
            int[] hostResetList = null;
            bool hostReset = false;
            foreach (var item in array)
            {
                if (pendingRequests.TryRemove(item.Key, out var value))
                {
                    // A full refresh supersedes the rest. Snapshot entries after this one are not
                    // removed and stay queued.
                    if (item.Key == -1)
                    {
                        hostReset = true;
                        break;
                    }

                    incrementalUpdateList.Add(item.Key);
                    // A host with no hop and no host list cannot be updated incrementally, so a
                    // full refresh is forced.
                    if (hops.FirstOrDefault(s => s.Host.HostID == item.Key) == null && value.HostIds == null)
                    {
                        hostReset = true;
                        break;
                    }
                    // Only a strictly later request replaces the host list, so among equal times
                    // the first one seen keeps it.
                    if (value.Time > latestStartTime)
                    {
                        latestStartTime = value.Time;
                        if (value.HostIds != null)
                        {
                            hostResetList = value.HostIds;
                        }
                    }
                }
            }

            timeTraceEnded = session.Timer.ResolvedEnd;
            traceBeganTime = session.Timer.ResolvedStart;

            if (hostReset)
            {
                IRouteHostStats hostSampleInfo = collector.GetTraceStats(traceBeganTime, timeTraceEnded, HostSource.StatDefs.GetDefinitionNames());
                // Cancellation is checked only after the fetch returns, so a fetch already running
                // completes and its result is dropped.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (hostSampleInfo != null)
                {
                    hostSampleInfo.SetStatDefs(HostSource.StatDefs);
                    // The request's host list is used only when the stats carry none. If it is
                    // still null, ApplyStats keeps the current hops.
                    if (hostSampleInfo.RouteHosts == null)
                    {
                        hostSampleInfo.RouteHosts = hostResetList;
                    }
                    ApplyStats(hostSampleInfo);
                }
            }
            else if (incrementalUpdateList.Count > 0)
            {
                IRouteHostStats hostSampleInfo = collector.GetTraceStatsByHostIDs(incrementalUpdateList.ToArray(),
                    traceBeganTime, timeTraceEnded, HostSource.StatDefs.GetDefinitionNames());
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                if (hostSampleInfo != null)
                {
                    hostSampleInfo.SetStatDefs(HostSource.StatDefs);
                    if (hostSampleInfo.RouteHosts == null)
                    {
                        hostSampleInfo.RouteHosts = hostResetList;
                    }
                    ApplyStats(hostSampleInfo);
                }
            }

        }

        /// <summary>
        /// Waits for queued requests and processes them until cancelled or the collector closes.
        /// </summary>
        private void SessionLedgerMonitor(CancellationTokenSource cts)
        {
			FileWatch.Logger.Log(Messages2.Bv());

			// Nothing ever sets this event, so WaitOne acts as a plain delay of Interval.
			ManualResetEvent pollInterval = new ManualResetEvent(false);

            while (!cts.IsCancellationRequested)
            {
                try
                {
                    // The wait applies only while the window is not live, so live windows handle
                    // each signal immediately. A zero or negative Interval disables the wait.
                    if (Interval.Ticks > 0 && !Window.IsLive)
                    {
                        pollInterval.WaitOne(Interval);
                    }

                    // This blocks until a request is queued or Shutdown signals. The
                    // AutoResetEvent resets after releasing one waiter, and it starts signaled, so
                    // the first pass does not block.
                    refreshSignal.WaitOne();

                    if (cts.IsCancellationRequested)
                    {
                        break;
                    }

                    // A signal that arrives with nothing queued is consumed, and the loop returns
                    // to waiting.
                    if (collector == null || pendingRequests.Count == 0)
                    {
                        continue;
                    }

                    // A closed collector ends the loop for good. Only a new Start creates another.
                    if (collector.GetStatus() == CollectorStatus.Closed)
                    {
                        break;
                    }
					MonitorSessionActivity(cts.Token);
				}
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    errorRaised?.Invoke(e);
                }
            }
        }

		/// <summary>
		/// Stops monitoring.
		/// </summary>
		public void Shutdown()
        {
            // Setting the signal wakes a loop blocked in WaitOne so that it can see the
            // cancellation. Cancelling refreshCancellation is permanent, so later RequestRefresh
            // calls still fetch but never apply the results.
            refreshSignal.Set();
            refreshCancellation.Cancel();
            monitorCancellation?.Cancel();
        }

        /// <summary>
        /// Runs the monitoring loop with the current cancellation source.
        /// </summary>
        private void ThreadStart()
        {
            // This reads monitorCancellation when the task begins running.
            SessionLedgerMonitor(monitorCancellation);
        }
        #endregion
    }
}
