using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using aka;
using App.Metrics;
using ErrorReporting;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace AlertClient
{
    public partial class CloudConnectHost
    {
        /// <summary>
        /// A new collector of the target (its address and host name when they are known already), with its session in the
        /// session storage; the configuration's trace interval when none is given. Returns its id.
        /// </summary>
        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            CallSession collector = new CallSession(Transport, settingsStore, string.IsNullOrEmpty(newSessionID) ? null : newSessionID) { NameResolver = timer };
            collector.SetConfiguration(configID);
            collector.SetTraceInterval(traceInterval == default(TimeSpan) ? collector.ApplicationSettings.TraceInterval : traceInterval);
            ICollectorSession stored = CreateStoredSession(collector, targetDescription);
            if (stored != null)
                collector.SetSessionPersistenceStore(stored);
            collector.SetTargetDescription(targetDescription, targetIP, targetHostname);
            AddPingSession(collector);
            AddToRunningSquad(collector);
            if (autoStart)
                collector.Start();
            return collector.CollectorID;
        }

        public Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            return Task.Run(() => CreateNewTrace(targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart));
        }

        // The collector's session in the session storage, ad hoc or kept as the settings say; null without a storage.
        private ICollectorSession CreateStoredSession(CallSession collector, string targetDescription)
        {
            if (persistenceStore == null)
                return null;
            bool adHoc = settingsStore.GetServerSettings().AdHocSettings.StartNewSessionsAdHocMode;
            ICollectorSession stored = persistenceStore.CreateSessionWithOptions(collector.SessionID, targetDescription, mode: collector.Mode, persist: !adHoc);
            stored.SetPersistenceMode(adHoc ? SessionPersistenceMode.AdHoc : SessionPersistenceMode.PersistLocally);
            return stored;
        }

        public ICollector GetCollectorByID(string collectorID)
        {
            return FindCollector(collectorID);
        }

        public string GetCollectorIDBySessionID(string sessionID)
        {
            return FindSessionById(sessionID)?.CollectorID;
        }

        public Task<ICollector> GetCollectorBySessionId(string sessionId)
        {
            return Task.FromResult<ICollector>(FindSessionById(sessionId));
        }

        public bool ContainsCollectorKey(string collectorID)
        {
            return collectorID != null && collectorsByCollectorId.ContainsKey(collectorID);
        }

        public bool HasAnyCollectors()
        {
            return !collectorsByCollectorId.IsEmpty;
        }

        public int CollectorCount()
        {
            return collectorsByCollectorId.Count;
        }

        public int RunningCollectorCount()
        {
            return collectorsByCollectorId.Values.Count(c => c.GetStatus() == CollectorStatus.Running);
        }

        public string[] GetRunningCollectorsIDs()
        {
            return collectorsByCollectorId.Values.Where(c => c.GetStatus() == CollectorStatus.Running).Select(c => c.CollectorID).ToArray();
        }

        public void PauseAllRunningCollectors()
        {
            foreach (CallSession collector in collectorsByCollectorId.Values.Where(c => c.GetStatus() == CollectorStatus.Running))
                collector.Pause();
        }

        /// <summary>
        /// Closes the collector; it leaves the summaries and is served no more.
        /// </summary>
        public void CloseCollector(string collectorID)
        {
            FindCollector(collectorID)?.Close(false);
        }

        // The collector's Closed status: it leaves the engine, the running squad and the summaries.
        private void OnCollectorClosed(CallSession collector)
        {
            RemoveCollector(collector, true);
            if (squadSessions.TryRemove(collector.SessionID, out ISquadSession squadSession))
                persistenceStore.SquadManager.RemoveSquadSession(squadSession.DbID);
            foreach (PingEvent summary in GetAllSummaries())
                summary.RemoveAllHostsFromSession(collector.SessionID);
        }

        public void CloseCollectors()
        {
            foreach (string collectorID in collectorsByCollectorId.Keys.ToArray())
                CloseCollector(collectorID);
        }

        public ICollectorSessionData[] GetCollectorSessionData()
        {
            return collectorsByCollectorId.Values.Select(c => (ICollectorSessionData)new CollectorSessionData { CollectorID = c.CollectorID, SessionID = c.SessionID }).ToArray();
        }

        /// <summary>
        /// The statistics of each request's collector (the request's id) over its range.
        /// </summary>
        public TraceStatResult[] GetTraceStatsByWebRequests(IPingserverWebStatRequest[] requests, int[] StatDefIDs)
        {
            return requests.Select(request => (TraceStatResult)new RouteStatResult { ID = request.ID, Stats = GetSession(request.ID).GetTraceStats(request.Start, request.End, StatDefIDs) }).ToArray();
        }

        public IHostStatDef[] GetAllHostStatDefs()
        {
            return HostStatDef.All.Cast<IHostStatDef>().ToArray();
        }

        /// <summary>
        /// A progress a client follows (by its loader id) while a load it asks for runs.
        /// </summary>
        public IProgressInfo CreateProgressInfo()
        {
            ProgressInfo progress = new ProgressInfo(Transport);
            progressInfos[progress.LoaderID] = progress;
            return progress;
        }

        private ProgressInfo FindProgressInfo(string loaderID)
        {
            return loaderID != null && progressInfos.TryGetValue(loaderID, out ProgressInfo progress) ? progress : null;
        }

        /// <summary>
        /// Raises an error, for a client to see how the server's errors reach it.
        /// </summary>
        public void ThrowTextException()
        {
            throw new Exception(Messages2.TestExceptionText());
        }
    }
}
