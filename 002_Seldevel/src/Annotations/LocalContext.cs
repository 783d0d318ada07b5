using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;

namespace Annotations
{
	/// <summary>
	/// A session over several targets (a summary): its rows are targets, not the hops of one route. Its entries are
	/// the summary's hosts, each on its collector; its configuration is the summary's.
	/// </summary>
	public class LocalContext : Events.SessionBase
	{
		private readonly ISummary summary;

		private Events.HostRegistry hostRegistry;

		private TimeSpan interval;

		public LocalContext(IPingServer pingServer, Seldevel.Licensing.ILicenseService licenseService, DisplaySettings displaySettings, GeneralSettings generalSettings, ErrorReporting.ColumnDefList columns, ISummary summary) : base(pingServer, displaySettings, generalSettings)
		{
			this.summary = summary;
			SetPrimarySample(columns);
			SetSecondarySample(columns);
			SetSessionState(new Events.HostRegistry(pingServer, this, false, licenseService.GetCurrent().EffectiveMode));
			interval = pingServer.GetDefaultTraceInterval();
		}

		public ISummary GetSummary() => summary;

		public string GetUniqueID() => summary.UniqueID;

		public bool IsAllTargets() => summary.IsAllTargets;

		/// <summary>The latency scale the summary's rows are drawn with.</summary>
		public float GetLatencyScale() => 1f;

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

		/// <summary>The summary's collector whose target's name, address or alias contains the text.</summary>
		public override bool TryGetCollector(string searchText, out ICollector collector)
		{
			collector = GetEntries().Select(entry => entry.CollectorID).Distinct().Select(pingServer.GetCollectorByID).FirstOrDefault(found => found != null
				&& (found.TargetHost.HostName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
					|| found.TargetHost.IPAddress.ToString().IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0
					|| found.TargetHost.AliasName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0));
			return collector != null;
		}

		public override string GetName() => summary.ConfigurationID;

		public override void SetName(string name) => summary.SetConfigID(name);

		public override TimeSpan GetInterval() => interval;

		public override void SetInterval(TimeSpan value) => interval = value;

		public override Events.HostRegistry GetSessionState() => hostRegistry;

		protected override void SetSessionState(Events.HostRegistry state) => hostRegistry = state;
	}
}
