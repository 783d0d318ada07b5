using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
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
		/// Adds a host of a collector to the summary as a row.
		/// </summary>
		public Task AddHost(string collectorId, int hostId)
		{
			summary.AddHost(collectorId, hostId);
			return LoadTrace();
		}
	}
}
