using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Annotations;
using App.Metrics;
using Archive;
using Caching;
using ErrorReporting;
using IcmpSockets;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Utils;

namespace AlertClient
{
	/// <summary>
	/// The collector of one trace (008 calls it Collector): it resolves its target, finds the route with increasing TTL and,
	/// every trace interval, probes each hop (or the final hop only) through the packet generator of its configuration.
	/// It keeps the sample sets, routes, hosts and comments of the trace and hands them to its session storage.
	/// </summary>
	public partial class CallSession : RemotableService, ICollector
	{
		private readonly ISettingStorage settings;
		private readonly object statusLock = new object();
		private List<Comment> comments => SampleSet.Comments;
		private readonly HashSet<int> hostsWithAlert = new HashSet<int>();
		private readonly ConcurrentDictionary<int, HostEvents> hostEvents = new ConcurrentDictionary<int, HostEvents>();
		private ServerConfiguration configuration;
		private TimeSpan traceInterval;
		private CollectorStatus status = CollectorStatus.Uninitialized;

		/// <summary>
		/// Load windows a view fetched from storage lately, kept in memory for a while.
		/// </summary>
		public readonly List<FileTimes> RecentFetches = new List<FileTimes>();

		/// <summary>
		/// Routes kept in the route store though no sample set in memory uses them (the one being traced).
		/// </summary>
		public readonly List<CachedEntry> PinnedRoutes = new List<CachedEntry>();

		public event HostAlertChangedHandler HostHasAlertChanged;
		public event TraceEventHandler TraceHopEvent;
		public event TraceEventNotifier TraceCompleteEvent;
		public event CollectorStatusListener StatusChanged;
		public event PersistenceModeChangedHandler PersistenceModeChanged;
		public event DynamicDnsModeChangedHandler DynamicDnsModeChanged;
		public event CommentChangedHandler CommentsChanged;
		public event HostNameResolvedHandler HostNameChanged;
		public event ConfigurationChangedHandler ConfigurationChanged;
		public event TraceIntervalChangedHandler TraceIntervalChanged;
		public event FinalHopChangedHandler FinalHopOnlyChanged;
		public event TargetHostChangedHandler TargetHostChanged;
		public event StartedHandler CustomColumnChanged;
		public event Action<string> UINotice;

		/// <param name="transport">The remoting server the collector is served on; null for none.</param>
		/// <param name="settings">Where its configuration is read from.</param>
		public CallSession(IServerTransport transport, ISettingStorage settings, string sessionId = null, CollectorMode mode = CollectorMode.Local) : base(transport, nameof(ICollector))
		{
			this.settings = settings;
			Mode = mode;
			CollectorID = Guid.NewGuid().ToString("N");
			SessionID = sessionId ?? CollectorID;
			SampleSet = new MonitoredSampleSet(this);
			PersistenceInterface = new Session();
			ReportingModule = new ReportingModule(this);
			SetConfiguration(null);
			traceInterval = ApplicationSettings.TraceInterval;
		}

		public string CollectorID { get; set; }
		public string SessionID { get; set; }
		public string OriginalTarget { get; set; }
		public DateTime FirstStartedAt { get; set; }
		public string SentinelID { get; set; }
		public long HubSentinelID { get; set; }
		public bool IsTracingFullRoute { get; set; }
		public bool RequiresResetToStart { get; set; }

		public CollectorMode Mode { get; }

		/// <summary>
		/// The sample sets and routes of the trace.
		/// </summary>
		public MonitoredSampleSet SampleSet { get; }

		public Hosts Hosts { get; } = new Hosts(null);

		/// <summary>
		/// The session storage the trace is handed to; a <see cref="Session"/> (nothing stored) until one is set.
		/// </summary>
		public ICollectorSession PersistenceInterface { get; private set; }

		/// <summary>
		/// Aggregates the sample sets into buckets for the session storage.
		/// </summary>
		public ReportingModule ReportingModule { get; }

		/// <summary>
		/// The engine settings of the collector's configuration.
		/// </summary>
		public CollectorSettings ApplicationSettings => configuration.Engine;

		public IHost TargetHost => Hosts.TargetHost;

		public void SetSessionPersistenceStore(ICollectorSession store)
		{
			PersistenceInterface = store;
		}

		/// <summary>
		/// The session storage's trace controller, which keeps the aggregated buckets.
		/// </summary>
		public void SetController(ITraceController controller)
		{
			ReportingModule.Controller = controller;
		}

		/// <summary>
		/// The target as the user wrote it, and its address and host name when they are known already.
		/// </summary>
		public void SetTargetDescription(string description, IPAddress address, string hostName)
		{
			OriginalTarget = description;
			if (address != null && !address.Equals(IPAddress.None))
				SetTarget(address, hostName);
		}

		private void SetTarget(IPAddress address, string hostName)
		{
			NetworkHost host = Hosts.FindByAddress(address) ?? Hosts.AddHost(address);
			if (!string.IsNullOrEmpty(hostName))
				host.HostName = hostName;
			Hosts.SetTargetHost(host);
			PersistenceInterface.RecordEvent(host, SampleSet, Hosts);
			PersistenceInterface.AssignHosts(Hosts);
			TargetHostChanged?.Invoke(new TargetHostChangedArgs { CollectorID = CollectorID, HostID = host.HostID, IPAddress = address });
			if (string.IsNullOrEmpty(host.HostName))
				ResolveHostName(host);
		}

		#region Status

		public CollectorStatus GetStatus()
		{
			return status;
		}

		public Task<CollectorStatus> GetStatusAsync()
		{
			return Task.FromResult(status);
		}

		public CollectorStatus Start()
		{
			bool firstTime;
			lock (statusLock)
			{
				if (status == CollectorStatus.Running || status == CollectorStatus.Closed || status == CollectorStatus.AdminPaused)
					return status;
				firstTime = FirstStartedAt == default(DateTime);
				if (firstTime)
					FirstStartedAt = Clock.UtcNow;
				if (RequiresResetToStart)
				{
					SampleSet.Reset();
					RequiresResetToStart = false;
				}
				StartTracing();
				status = CollectorStatus.Running;
			}
			RaiseStatusChanged(CollectorAction.Started, firstTime);
			return status;
		}

		public CollectorStatus Pause()
		{
			return Stop(CollectorStatus.Paused, CollectorAction.Paused);
		}

		/// <summary>
		/// An administrator takes the collector (disable: it stops and cannot be started) or gives it back (paused).
		/// </summary>
		public CollectorStatus AdminAppropriation(bool disable)
		{
			if (disable)
				return Stop(CollectorStatus.AdminPaused, CollectorAction.Paused);
			lock (statusLock)
			{
				if (status == CollectorStatus.AdminPaused)
					status = CollectorStatus.Paused;
			}
			return status;
		}

		public CollectorStatus Close(bool allCollectorsClosing)
		{
			Stop(CollectorStatus.Closed, CollectorAction.Closed);
			PersistenceInterface.Flush();
			return status;
		}

		private CollectorStatus Stop(CollectorStatus newStatus, CollectorAction action)
		{
			lock (statusLock)
			{
				if (status == newStatus || status == CollectorStatus.Closed)
					return status;
				StopTracing();
				status = newStatus;
			}
			RaiseStatusChanged(action, false);
			return status;
		}

		private void RaiseStatusChanged(CollectorAction action, bool firstTime)
		{
			StatusChanged?.Invoke(new CollectorStatusEventArgs { CollectorID = CollectorID, Action = action, NewStatus = status, FirstTimeStarted = firstTime });
		}

		public bool RequiresEntireDataAggregation()
		{
			return false;
		}

		#endregion

		#region Configuration

		public string GetConfigurationID()
		{
			return configuration.ID;
		}

		public Task<string> GetConfigurationIDAsync()
		{
			return Task.FromResult(GetConfigurationID());
		}

		public string GetConfigurationName()
		{
			return configuration.Name;
		}

		public Task<string> GetConfigurationNameAsync()
		{
			return Task.FromResult(GetConfigurationName());
		}

		/// <summary>
		/// Takes the configuration (the default one for null); its final-hop-only setting and ping type apply from the next trace.
		/// </summary>
		public void SetConfiguration(string configID)
		{
			configuration = settings.GetServerConfiguration(configID);
			IsTracingFullRoute = !configuration.Engine.FinalHopOnly;
			lock (statusLock)
			{
				// a running trace goes on with the packet generator of the configuration's ping type
				if (status == CollectorStatus.Running)
				{
					StopTracing();
					StartTracing();
				}
			}
			ConfigurationChanged?.Invoke(new ConfigurationChangedArgs { CollectorID = CollectorID, ConfigurationID = configuration.ID, ConfigurationName = configuration.Name });
		}

		public void SetTraceInterval(TimeSpan interval)
		{
			traceInterval = interval;
			TraceIntervalChanged?.Invoke(new TraceIntervalChangedArgs { CollectorID = CollectorID, Interval = interval });
		}

		public TimeSpan GetTraceInterval()
		{
			return traceInterval;
		}

		public Task<TimeSpan> GetTraceIntervalAsync()
		{
			return Task.FromResult(traceInterval);
		}

		public bool IsTracingToFullRoute()
		{
			return IsTracingFullRoute;
		}

		/// <summary>
		/// Traces the full route or the final hop only from the next trace on, with a comment to say so when one is given.
		/// </summary>
		public void AdjustRoute(bool showFullRoute, Comment comment = null)
		{
			IsTracingFullRoute = showFullRoute;
			FinalHopOnlyChanged?.Invoke(new FinalHopOnlyChangedArgs { CollectorID = CollectorID, FinalHopOnly = !showFullRoute });
			if (comment != null)
				UpdateComment(comment, CommentAction.Create);
		}

		public string GetSentinelName()
		{
			return settings.GetMagHubClientSettings()?.SentinelInfos?.FirstOrDefault(info => info.ID == HubSentinelID)?.Name ?? SentinelID ?? string.Empty;
		}

		public Task<string> GetSentinelNameAsync()
		{
			return Task.FromResult(GetSentinelName());
		}

		#endregion

		#region Persistence

		public SessionPersistenceMode GetPersistenceMode()
		{
			return PersistenceInterface.GetPersistenceMode();
		}

		public Task<SessionPersistenceMode> GetPersistenceModeAsync()
		{
			return Task.FromResult(GetPersistenceMode());
		}

		public Task SetPersistenceMode(SessionPersistenceMode newMode)
		{
			SessionPersistenceMode oldMode = GetPersistenceMode();
			PersistenceInterface.SetPersistenceMode(newMode);
			if (oldMode != newMode)
				PersistenceModeChanged?.Invoke(new SessionPersistenceModeChangedEventArgs { OldMode = oldMode, NewMode = newMode });
			return Task.CompletedTask;
		}

		public void SetDynamicDnsMode(DynamicDnsMode newMode)
		{
			DynamicDnsMode oldMode = PersistenceInterface.GetDynamicDnsMode();
			PersistenceInterface.SetDynamicDnsMode(newMode);
			if (oldMode != newMode)
				DynamicDnsModeChanged?.Invoke(new SessionDynamicDnsModeChangedEventArgs { OldMode = oldMode, NewMode = newMode });
		}

		/// <summary>
		/// True once the session storage keeps the trace under a session of its own.
		/// </summary>
		public bool HasBeenPersisted()
		{
			return PersistenceInterface.GetRecordCount() > 0;
		}

		/// <summary>
		/// Keeps the trace: the storage saves what it holds of it.
		/// </summary>
		public void PersistEntities(string progressLoaderID)
		{
			PersistenceInterface.SetPersistenceMode(SessionPersistenceMode.PersistLocally);
			// The routes in memory are stored before their sample sets, each taking the id the storage gives it.
			CachedEntry[] routes = SampleSet.SampleStore.Entries.ToArray();
			foreach (CachedEntry route in routes)
				SampleSet.SampleStore.Remove(route);
			foreach (CachedEntry route in routes)
			{
				route.Id = 0;
				PersistenceInterface.RecordHop(route, SampleSet, Hosts);
				SampleSet.SampleStore.TryAdd(route);
			}
			PersistenceInterface.UpdateProgress(SampleSet, Hosts, null);
		}

		public void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad)
		{
			PersistenceInterface.ExportHops(SampleSet, Hosts, startTime, endTime, extraSamplesBefore, maxSamplesToLoad);
		}

		/// <summary>
		/// Aggregates the sample sets collected so far (see <see cref="ReportingModule"/>).
		/// </summary>
		public void ProcessSampleSetAggregation(ProgressInfo progressInfo = null)
		{
			ReportingModule.ReportData(SessionID, GetDataTemporals().End, ApplicationSettings.AggregationBucketSize, GetPersistenceMode(), Mode, null);
		}

		/// <summary>
		/// The times of the first and last sample sets in memory; the start time (or now) for both while there is none.
		/// </summary>
		public IDateTimeRange GetDataTemporals()
		{
			if (SampleSet.Timeline.Count == 0)
			{
				DateTime time = FirstStartedAt == default(DateTime) ? Clock.UtcNow : FirstStartedAt;
				return new DateTimeRange(time, time);
			}
			return new DateTimeRange(SampleSet.FirstSampleTime, SampleSet.LastSampleTime);
		}

		public Task<IDateTimeRange> GetDataTemporalsAsync()
		{
			return Task.FromResult(GetDataTemporals());
		}

		#endregion

		#region Hosts

		public IHost GetTargetHost()
		{
			return TargetHost;
		}

		public IHost GetHost(int hostID)
		{
			return Hosts.GetHostByHostID(hostID);
		}

		public IHost[] GetHosts(int[] hostIDs)
		{
			return hostIDs.Select(id => Hosts.GetHostByHostID(id)).ToArray();
		}

		public int[] GetHostIDs()
		{
			return Hosts.GetHosts().Select(host => host.HostID).ToArray();
		}

		/// <summary>
		/// The id of the host with the address; -1 when there is none.
		/// </summary>
		public int FindHostByIP(IPAddress ip)
		{
			return Hosts.FindByAddress(ip)?.HostID ?? -1;
		}

		public string GetOriginalTargetWithAlias()
		{
			string alias = TargetHost?.AliasName;
			return string.IsNullOrEmpty(alias) ? OriginalTarget : string.Format(aka.Messages2.TargetWithAlias(), OriginalTarget, alias);
		}

		public Task<IList<IHost>> GetRouteHostsAtTime(DateTime time)
		{
			TimedEntry sample = GetSampleAt(time);
			IList<IHost> hosts = sample == null ? new List<IHost>() : sample.Entry.Hops.Values.Cast<IHost>().ToList();
			return Task.FromResult(hosts);
		}

		public bool HostHasAlert(int hostID)
		{
			lock (hostsWithAlert)
				return hostsWithAlert.Contains(hostID);
		}

		public void SetHostHasAlert(int hostID, bool hasAlert)
		{
			bool changed;
			lock (hostsWithAlert)
				changed = hasAlert ? hostsWithAlert.Add(hostID) : hostsWithAlert.Remove(hostID);
			if (changed)
				HostHasAlertChanged?.Invoke(new HostHasAlertChangedArgs { HostID = hostID, HasAlert = hasAlert });
		}

		public IHostEvents GetHostEvents(int hostID)
		{
			return hostEvents.GetOrAdd(hostID, id => new HostEvents(Transport, id));
		}

		public void ReResolveDnsName(int hostID)
		{
			NetworkHost host = Hosts.GetHostByHostID(hostID);
			if (host != null && host != Hosts.EmptyHost)
				ResolveHostName(host);
		}

		public void RenameHost(int hostID, string newName)
		{
			NetworkHost host = Hosts.GetHostByHostID(hostID);
			if (host == null)
				return;
			host.AliasName = newName ?? string.Empty;
			OnHostNameChanged(host);
		}

		public void SetCustomValue(int hostID, string key, string val)
		{
			NetworkHost host = Hosts.GetHostByHostID(hostID);
			if (host == null)
				return;
			host.SetAttribute(key, val);
			PersistenceInterface.Attach(host);
			CustomColumnChanged?.Invoke();
		}

		public string GetCustomValue(int hostID, string key)
		{
			return Hosts.GetHostByHostID(hostID)?.GetAttribute(key) ?? string.Empty;
		}

		public bool IsUsingCustomColumnValues()
		{
			return Hosts.GetHosts().Any(host => host.HasAttributes());
		}

		private void OnHostNameChanged(NetworkHost host)
		{
			PersistenceInterface.Attach(host);
			HostNameResolutionArgs args = new HostNameResolutionArgs(host) { DisplayName = host.PreferredName };
			HostNameChanged?.Invoke(args);
			if (hostEvents.TryGetValue(host.HostID, out HostEvents events))
				events.RaiseHostNameChanged(args);
		}

		#endregion

		#region Comments

		public IList<IComment> GetComments()
		{
			lock (comments)
				return comments.Cast<IComment>().ToList();
		}

		/// <summary>
		/// The comment nearest to the date, if it is within the given minutes of it.
		/// </summary>
		public IComment GetComment(DateTime date, double maxDiffMinutes)
		{
			lock (comments)
				return comments.Where(c => Math.Abs((c.Date - date).TotalMinutes) <= maxDiffMinutes).OrderBy(c => Math.Abs((c.Date - date).Ticks)).FirstOrDefault();
		}

		public IComment UpdateComment(IComment comment, CommentAction action)
		{
			Comment kept;
			lock (comments)
			{
				kept = comments.FirstOrDefault(c => c.CommentID == comment.CommentID);
				switch (action)
				{
					case CommentAction.Create:
						kept = new Comment(comment.Date, comment.Text) { CommentID = comments.Count == 0 ? 1 : comments.Max(c => c.CommentID) + 1 };
						comments.Add(kept);
						break;
					case CommentAction.Update:
						if (kept == null)
							return null;
						kept.Date = comment.Date;
						kept.Text = comment.Text;
						break;
					case CommentAction.Delete:
						if (kept == null)
							return null;
						comments.Remove(kept);
						break;
					default:
						return kept;
				}
			}
			if (action != CommentAction.Delete)
				PersistenceInterface.ApplyFilter(kept);
			else
				PersistenceInterface.DeleteRecord(kept.DbID);
			CommentsChanged?.Invoke(new CommentChangedArgs { Comment = kept, Action = action, CollectorID = CollectorID });
			return kept;
		}

		#endregion

		/// <summary>
		/// The trace events of one host.
		/// </summary>
		private class HostEvents : RemotableService, IHostEvents
		{
			public HostEvents(IServerTransport transport, int hostID) : base(transport, nameof(IHostEvents))
			{
				HostID = hostID;
			}

			public int HostID { get; set; }

			public event TraceEventHandler TraceHop;

			public event HostNameResolvedHandler HostNameChanged;

			public void RaiseTraceHop(ITraceEventArgs args)
			{
				TraceHop?.Invoke(args);
			}

			public void RaiseHostNameChanged(IHostNameResolutionArgs args)
			{
				HostNameChanged?.Invoke(args);
			}
		}
	}
}
