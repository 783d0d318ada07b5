using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;

namespace Events
{
	/// <summary>
	/// The host graphs of a trace session: one <see cref="HostLatencyTracker"/> per host, kept up to date by the session's trace events.
	/// </summary>
	public class HostRegistry
	{
		/// <summary>
		/// Gives the hop number of a host on the session's route.
		/// </summary>
		public delegate int HostRegistryHandler(IHost host, string collectorId);

		private readonly IPingServer pingServer;
		private readonly SessionBase session;
		private readonly bool isTemporary;
		private readonly LicenseStatusMode licenseStatus;
		private readonly aO presenterSource = new aO();
		private readonly Dictionary<string, HostLatencyTracker> trackers = new Dictionary<string, HostLatencyTracker>();

		/// <summary>
		/// Raised when a host graph fails.
		/// </summary>
		public event Archive.ErrorHandler OnHostResolved;

		/// <summary>
		/// Raised when a host graph is added or taken out.
		/// </summary>
		public event Action<RegistryEventArgs> OnTrace;

		public HostRegistryHandler RelayCall;

		/// <summary>
		/// Runs the graphs' work that must be done on the window's thread; given to each graph made.
		/// </summary>
		public DelayedActionHandler Scheduler;

		/// <summary>
		/// Gives the position of the graph the window shows as selected.
		/// </summary>
		public Func<int> SelectedGraphIndex;

		/// <summary>
		/// True for the graphs of a summary (its rows are targets).
		/// </summary>
		public bool IsSummary => session is Annotations.LocalContext;

		/// <param name="isTemporary">True for a session that loads its graphs by hand (one picture), so their workers do not start.</param>
		public HostRegistry(IPingServer pingServer, SessionBase session, bool isTemporary, LicenseStatusMode licenseStatus)
		{
			this.pingServer = pingServer;
			this.session = session;
			this.isTemporary = isTemporary;
			this.licenseStatus = licenseStatus;
		}

		public HostLatencyTracker[] GetAll()
		{
			lock (trackers)
			{
				return trackers.Values.ToArray();
			}
		}

		/// <summary>
		/// The graph of the host, made the first time it is asked for.
		/// </summary>
		public HostLatencyTracker GetTracker(IHost host, string collectorId)
		{
			string key = HostLatencyTracker.BuildKey(collectorId, host.HostID);
			HostLatencyTracker tracker;
			lock (trackers)
			{
				if (trackers.TryGetValue(key, out tracker))
					return tracker;
				tracker = new HostLatencyTracker();
				tracker.Initialize(pingServer.GetCollectorByID(collectorId), host, presenterSource, session.Timer, licenseStatus);
				tracker.AddFaulted((message, exception) => OnHostResolved?.Invoke(exception));
				tracker.AddHideRequested(Hide);
				tracker.SetScheduler(Scheduler);
				trackers.Add(key, tracker);
			}
			tracker.SetPosition(RelayCall?.Invoke(host, collectorId) ?? 0);
			tracker.SubscribeHostEvents();
			if (!isTemporary)
				tracker.StartWorker();
			OnTrace?.Invoke(new RegistryEventArgs(tracker));
			return tracker;
		}

		/// <summary>
		/// The shown graph of the host; null when it has none.
		/// </summary>
		public HostLatencyTracker Find(IHost host)
		{
			return GetAll().FirstOrDefault(tracker => tracker.GetHost2()?.HostID == host?.HostID);
		}

		/// <summary>
		/// Takes the graph out of the shown ones.
		/// </summary>
		public void Hide(HostLatencyTracker tracker)
		{
			lock (trackers)
			{
				if (!trackers.Remove(tracker.GetDisplayLabel()))
					return;
			}
			tracker.RaiseStopped();
			tracker.Dispose();
			OnTrace?.Invoke(new RegistryEventArgs(tracker, false));
		}

		/// <summary>
		/// Shows the same period, ending at the same time, in every graph but the one given.
		/// </summary>
		public void AlignGraphs(HostLatencyTracker source, DateTime end, TimeSpan window)
		{
			foreach (HostLatencyTracker tracker in GetAll().Where(tracker => tracker != source))
			{
				tracker.SetWindow(window);
				tracker.SetStartTime(end);
			}
		}

		/// <summary>
		/// Asks every graph to load its buckets again; false when there is none.
		/// </summary>
		public bool TryRefresh()
		{
			HostLatencyTracker[] all = GetAll();
			foreach (HostLatencyTracker tracker in all)
				tracker.SignalWorker();
			return all.Length > 0;
		}

		/// <summary>
		/// A trace came in: the graphs of its collector move their latest time on, and with it their window while the session is shown.
		/// </summary>
		public void OnTracert(ITraceEventArgs e, bool isActive)
		{
			foreach (HostLatencyTracker tracker in GetAll())
			{
				if (tracker.GetCollector()?.CollectorID != e.CollectorId)
					continue;
				if (tracker.GetLatestTime() < e.TraceDate)
					tracker.SetLatestTime(e.TraceDate);
				if (isActive && tracker.GetState().IsLive)
					tracker.ApplyLatestTimestamp();
				tracker.SignalWorker();
			}
		}

		/// <summary>
		/// The collector started or paused: the graphs take their hop numbers and names again and reload.
		/// </summary>
		public void Repurpose()
		{
			foreach (HostLatencyTracker tracker in GetAll())
			{
				if (RelayCall != null)
					tracker.SetPosition(RelayCall(tracker.GetHost2(), tracker.GetCollector()?.CollectorID));
				tracker.RefreshPreferredName();
				tracker.SignalWorker();
			}
		}

		/// <summary>
		/// The collector went away: its graphs leave the registry.
		/// </summary>
		public void ClearTraceData()
		{
			foreach (HostLatencyTracker tracker in GetAll())
				Hide(tracker);
		}

		public void Close()
		{
			HostLatencyTracker[] all;
			lock (trackers)
			{
				all = trackers.Values.ToArray();
				trackers.Clear();
			}
			foreach (HostLatencyTracker tracker in all)
			{
				tracker.RaiseStopped();
				tracker.Dispose();
			}
		}

		public List<IHost> GetHosts()
		{
			return GetAll().Select(tracker => tracker.GetHost2()).ToList();
		}

		/// <summary>
		/// Asks the collector for the name of a host whose graph has none yet.
		/// </summary>
		public void OnDnsUnresolved(int hostId, string collectorId)
		{
			ICollector collector = pingServer.GetCollectorByID(collectorId);
			IHost host = collector?.GetHost(hostId);
			if (host != null && string.IsNullOrEmpty(host.HostName))
				collector.ReResolveDnsName(hostId);
		}

		/// <summary>
		/// Whether the host has a graph in this session.
		/// </summary>
		public bool IsRelevant(IHost host)
		{
			return host != null && GetAll().Any(tracker => tracker.GetHost2()?.HostID == host.HostID);
		}
	}
}
