using System;
using System.Collections.Generic;
using System.Linq;
using App.Metrics;
using App.Strings;
using AlertClient;
using Caching;
using ErrorReporting;
using IcmpSockets;
using Microsoft.Data.Sqlite;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;

namespace DataAccess
{
	/// <summary>
	/// The store as the collector (AlertClient.CallSession) uses it: 002's ICollectorSession on the store's own members.
	/// </summary>
	public partial class SessionStore : ICollectorSession
	{
		/// <summary>
		/// Makes a new database's tables and indexes at the last schema level; takes an older one up to it.
		/// </summary>
		public static void PrepareDatabase(CachedDatabase database)
		{
			int version = database.QueryRead(connection =>
			{
				using (SqliteCommand command = connection.CreateCommand())
				{
					command.CommandText = StringTable.LookupText493();
					return Convert.ToInt32(command.ExecuteScalar());
				}
			});
			if (version != 0)
			{
				UpgradeSchema(database);
				return;
			}

			database.ExecuteWrite(connection =>
			{
				using (SqliteTransaction transaction = connection.BeginTransaction())
				{
					SqliteExtensions.CreateTables(connection, RequiredTables);
					SqliteExtensions.CreateIndexes(connection, Migrations);
					SqliteExtensions.SetSchemaVersion(connection, FinalSchemaLevel);
					transaction.Commit();
				}
			});
		}

		public void SubscribeCompletion(CompletionHandler handler) => Completed += handler;

		public void UnsubscribeCompletion(CompletionHandler handler) => Completed -= handler;

		public void SubscribeRecord(Action handler) => ProgressChanged += handler;

		public void UnsubscribeRecord(Action handler) => ProgressChanged -= handler;

		public void SubscribeRecord(Action<TimedEntry> handler) => SampleSaved += handler;

		public void UnsubscribeRecord(Action<TimedEntry> handler) => SampleSaved -= handler;

		public long GetRecordCount() => GetSessionId();

		public void SetRecordCount(long count) => SetSessionId(count);

		public string GetSessionName() => GetSessionGuid();

		public void SetSessionName(string name) => SetSessionGuid(name);

		public string GetHostName() => GetDisplayName();

		public void SetHostName(string hostName) => SetDisplayName(hostName);

		public string GetFilterLabel() => GetOrigin();

		public void SetFilterLabel(string label) => SetOrigin(label);

		public string GetHostFilter() => null;

		public void SetHostFilter(string filter)
		{
		}

		public long GetStartOffset() => 0L;

		public long GetEndOffset() => 0L;

		public void SetEndOffset(long offset)
		{
		}

		public void SetPersistenceMode(SessionPersistenceMode mode) => UpdatePersistenceMode(mode);

		public void SetDynamicDnsMode(DynamicDnsMode mode) => UpdateDynamicDnsMode(mode);

		public bool TryAddHost(MonitoredSampleSet samples, Hosts hosts, bool replace = true)
		{
			LoadHosts(samples, hosts);
			return true;
		}

		public void ApplyAutoRefresh(bool enabled)
		{
		}

		public bool GetIsRunning() => false;

		public bool GetIsPaused() => false;

		public int GetHopLimit() => 0;

		public void Start()
		{
		}

		public void Pause()
		{
		}

		public void SetTimeout(int timeout)
		{
		}

		public void UpdateProgress(MonitoredSampleSet samples, Hosts hosts, ProgressInfo progress) => SaveAll(samples, hosts, progress);

		public void RecordHop(CachedEntry entry, MonitoredSampleSet samples, Hosts hosts) => SaveRoute(entry, samples, hosts);

		public void RecordEvent(NetworkHost host, MonitoredSampleSet samples, Hosts hosts) => SaveHost(host, samples, hosts);

		public void RecordSample(TimedEntry entry, MonitoredSampleSet samples, Hosts hosts, long sequence) => SaveSample(entry, samples, hosts, sequence);

		public void AddSample(TimedEntry entry, MonitoredSampleSet samples, Hosts hosts) => SaveSample(entry, samples, hosts);

		public void Attach(NetworkHost host) => UpdateHost(host);

		public void AssignHosts(Hosts hosts) => SaveTargetHost(hosts);

		public void ApplyFilter(Comment comment) => SaveException(comment);

		public void SkipTo(long position) => ResetSequence(position);

		public TimedEntry[] GetSamples(MonitoredSampleSet samples, Hosts hosts, long start, long end, int maxCount) => LoadSampleRange(samples, hosts, start, end, maxCount);

		public List<TimedEntry> GetSamplesInRange(MonitoredSampleSet samples, Hosts hosts, DateTime start, DateTime end) => LoadSamples(samples, hosts, start, end);

		public void GetTimeRange(MonitoredSampleSet samples, Hosts hosts, out DateTime start, out DateTime end) => GetTimeRange(out start, out end);

		public void ExportHops(MonitoredSampleSet samples, Hosts hosts, DateTime start, DateTime end, int first, int count) => EnsureSamplesLoaded(samples, hosts, start, end, first, count);

		public CachedEntry GetHop(MonitoredSampleSet samples, Hosts hosts, long sequence) => LoadRoute(samples, hosts, sequence);

		public List<CachedEntry> GetHops(MonitoredSampleSet samples, Hosts hosts, int count) => LoadRoutes(samples, hosts, count);

		public CachedEntry GetHopAt(MonitoredSampleSet samples, Hosts hosts, DateTime time) => FindRouteAt(samples, hosts, time);

		public void CopyHops(MonitoredSampleSet samples, Hosts hosts, DateTime start, DateTime end) => DeleteSamples(samples, hosts, start, end);

		public bool HasHops(MonitoredSampleSet samples, DateTime start, DateTime end) => hostStore.GetDatabases(GetSessionGuid(), start, end) != null;

		public bool HasHop(MonitoredSampleSet samples, long sequence) => samples.Timeline.Values.Any(sample => sample.Version == sequence);

		public long GetTotalCount() => hostStore.GetSessionSizeAsync(GetSessionGuid()).Result;

		public void ClearHost(MonitoredSampleSet samples, Hosts hosts)
		{
		}

		public void RemoveHost(Hosts hosts)
		{
		}

		/// <summary>
		/// Saves what is queued and closes the session's files.
		/// </summary>
		public void Flush()
		{
			sessionStore.WaitForPending();
			hostStore.Flush(GetSessionGuid());
		}

		public ITraceController GetController() => null;

		public void RecordException(long id, ExceptionBundle bundle) => SaveExceptionBundle(id, bundle);

		public List<ExceptionBundle> GetExceptions() => GetExceptionBundles();

		public void ClearExceptions() => ClearExceptionBundles();

		public void Dismiss(long id)
		{
		}

		public bool GetHasErrors() => GetExceptionBundles().Any();

		public void Rename(string name) => SetDisplayName(name);

		public void SetRange(string name, long start, long end)
		{
		}
	}
}
