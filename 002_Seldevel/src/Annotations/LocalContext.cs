using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ErrorReporting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace Annotations
{
	/// <summary>
	/// A session over several targets (a summary): its rows are targets, not the hops of one route.
	/// </summary>
	public class LocalContext : Events.SessionBase
	{
		private readonly ISummary summary;
		private Events.HostRegistry hostRegistry;
		private List<ICollector> collectors = new List<ICollector>();
		private readonly List<Events.RouteHostEntry> rows = new List<Events.RouteHostEntry>();
		private readonly SemaphoreSlim refreshing = new SemaphoreSlim(1);
		private int refreshQueued;

		/// <summary>
		/// Raised, off the window's thread, when rows of the summary's grid changed: the row count, the changed rows by
		/// position, the largest peak latency and whether no row has sent a probe yet.
		/// </summary>
		public event Events.SampleBatchHandler RowsChanged;

		public LocalContext(IPingServer pingServer, ISummary summary, DisplaySettings displaySettings, GeneralSettings generalSettings, ColumnDefList columns, bool isLicensed) : base(pingServer, displaySettings, generalSettings)
		{
			this.summary = summary;
			SetPrimarySample(columns);
			SetSecondarySample(columns);
			SetSessionState(new Events.HostRegistry(pingServer, this, false, isLicensed ? LicenseStatusMode.Professional : LicenseStatusMode.Free));
		}

		public ISummary GetSummary() => summary;

		public string GetUniqueID() => summary.UniqueID;

		/// <summary>The latency scale the summary's rows are drawn with.</summary>
		public float GetLatencyScale() => 1f;

		/// <summary>The targets of the summary's loaded collectors.</summary>
		public IEnumerable<IHost> GetTargets()
		{
			return collectors.Select(collector => collector.TargetHost);
		}

		public ReadOnlyCollection<ISummaryItem> GetEntries()
		{
			return (summary.Hosts ?? new List<ISummaryItem>()).AsReadOnly();
		}

		public bool ContainsCollector(string collectorID)
		{
			return GetEntries().Any(entry => entry.CollectorID == collectorID);
		}

		public void AddCollectorHost(string collectorID, int hostID)
		{
			pingServer.AddHostToSummary(summary.UniqueID, collectorID, hostID);
		}

		public override string GetName()
		{
			return summary.Name;
		}

		public override void SetName(string name)
		{
			summary.SetName(name);
		}

		public bool IsAllTargets()
		{
			return summary.IsAllTargets;
		}

		/// <summary>
		/// The summary's rows: a host of a collector each.
		/// </summary>
		public List<ISummaryItem> GetHosts()
		{
			return summary.Hosts;
		}

		/// <summary>
		/// The trace interval of the summary's targets (the first one's; the engine's default when there is none).
		/// </summary>
		public override TimeSpan GetInterval()
		{
			return collectors.FirstOrDefault()?.GetTraceInterval() ?? pingServer.GetDefaultTraceInterval();
		}

		public override void SetInterval(TimeSpan interval)
		{
			foreach (ICollector collector in collectors)
				collector.SetTraceInterval(interval);
		}

		public override Events.HostRegistry GetSessionState()
		{
			return hostRegistry;
		}

		protected override void SetSessionState(Events.HostRegistry state)
		{
			hostRegistry = state;
		}

		public override bool TryGetCollector(string searchText, out ICollector collector)
		{
			collector = collectors.FirstOrDefault(c => new[] { c.TargetHost.HostName, c.TargetHost.AliasName, c.TargetHost.IPAddress?.ToString() }
				.Any(text => text?.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0));
			return collector != null;
		}

		/// <summary>
		/// Loads the collectors of the summary's rows; the time window spans their data.
		/// </summary>
		public async Task LoadTrace()
		{
			var loaded = new List<ICollector>();
			foreach (string collectorId in summary.Hosts.Select(item => item.CollectorID).Distinct())
			{
				ICollector collector = await pingServer.GetCollectorByIDAsync(collectorId);
				if (collector != null)
					loaded.Add(collector);
			}
			collectors = loaded;
			if (collectors.Count > 0)
			{
				Timer.Reference = collectors.Min(c => c.GetDataTemporals().Start);
				Timer.AnchorTime = collectors.Max(c => c.GetDataTemporals().End);
			}
		}

		/// <summary>
		/// The grid's rows: a target of the summary each, in the summary's order.
		/// </summary>
		public List<Events.RouteHostEntry> GetRows()
		{
			lock (rows)
				return rows.ToList();
		}

		/// <summary>
		/// Keeps the rows up to date with the summary's hosts and their trace events until the session is disposed.
		/// </summary>
		public void FollowSummary()
		{
			summary.TraceHopEvent += OnTraceHop;
			summary.SummaryChanged += OnSummaryChanged;
			QueueRefresh();
		}

		private void OnTraceHop(string collectorId, ITraceEventArgs args) => QueueRefresh();

		private void OnSummaryChanged(ISummaryChangedEventArgs args) => QueueRefresh();

		// One refresh runs at a time; the events that come meanwhile are served by one more.
		private void QueueRefresh()
		{
			if (Interlocked.Exchange(ref refreshQueued, 1) == 0)
				Task.Run(RefreshRowsAsync);
		}

		/// <summary>
		/// Brings the rows to the summary's hosts and their statistics over the time window, and tells RowsChanged
		/// what changed.
		/// </summary>
		public async Task RefreshRowsAsync()
		{
			await refreshing.WaitAsync();
			try
			{
				Interlocked.Exchange(ref refreshQueued, 0);
				await LoadTrace();
				var changed = new Dictionary<int, Events.RouteHostEntry>();
				int count, removed;
				float peak;
				bool idle;
				lock (rows)
				{
					var items = GetEntries().Select(item => (Item: item, Collector: collectors.FirstOrDefault(c => c.CollectorID == item.CollectorID))).Where(entry => entry.Collector != null).ToList();
					removed = rows.RemoveAll(row => !items.Any(entry => IsRowOf(row, entry.Item)));
					foreach (var (item, collector) in items)
					{
						Events.RouteHostEntry row = rows.FirstOrDefault(r => IsRowOf(r, item));
						bool isNew = row == null;
						if (isNew)
						{
							row = new Events.RouteHostEntry(rows.Count + 1) { Collector = collector };
							rows.Add(row);
						}
						bool rowChanged = row.Update(rows.IndexOf(row) + 1, true, collector.GetHost(item.HostID)) | isNew;
						IRouteHostStats stats = collector.GetTraceStatsByHostIDs(new[] { item.HostID }, Timer.ResolvedStart, Timer.ResolvedEnd, GetPrimarySample().StatDefs.GetDefinitionNames());
						stats?.SetStatDefs(GetPrimarySample().StatDefs);
						IRouteHostStat stat = stats?.Stats?.FirstOrDefault(s => s.HostID == item.HostID);
						if (stat != null)
							rowChanged |= row.UpdateFrom(stat);
						if (rowChanged)
							changed[rows.IndexOf(row)] = row;
					}
					peak = rows.Select(row => row.PeakLatency).Where(latency => !float.IsNaN(latency)).DefaultIfEmpty(0f).Max();
					idle = rows.All(row => row.Sent == 0);
					count = rows.Count;
				}
				if (changed.Count > 0 || removed > 0)
					RowsChanged?.Invoke(count, changed, peak, idle);
			}
			catch (Exception e)
			{
				RaiseError(e);
			}
			finally
			{
				refreshing.Release();
			}
		}

		private static bool IsRowOf(Events.RouteHostEntry row, ISummaryItem item)
		{
			return row.Collector.CollectorID == item.CollectorID && row.Host.HostID == item.HostID;
		}

		public override void Dispose()
		{
			summary.TraceHopEvent -= OnTraceHop;
			summary.SummaryChanged -= OnSummaryChanged;
			base.Dispose();
		}

		/// <summary>
		/// Adds a host of a collector to the summary as a row.
		/// </summary>
		public Task AddHost(string collectorId, int hostId)
		{
			summary.AddHost(collectorId, hostId);
			return LoadTrace();
		}
	}
}
