using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using aka;
using App.Metrics;
using Caching;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace AlertClient
{
    public partial class CloudConnectHost
    {
        // The running squad's sessions by session id.
        private readonly ConcurrentDictionary<string, ISquadSession> squadSessions = new ConcurrentDictionary<string, ISquadSession>();

        #region Sessions

        /// <summary>
        /// A collector of the stored session (the one already serving it, if any), with the session's hosts and samples; a
        /// session reopened joins the running squad in the state it is in.
        /// </summary>
        public string LoadSession(string sessionID)
        {
            return LoadSession(sessionID, true);
        }

        // The squad opening restores its sessions' collectors without their joining it again.
        private string LoadSession(string sessionID, bool joinSquad)
        {
            CallSession loaded = FindSessionById(sessionID);
            if (loaded != null)
                return loaded.CollectorID;
            ISessionSnapshot snapshot = persistenceStore?.GetSnapshot(sessionID) ?? throw new InvalidOperationException(string.Format(Messages2.SessionNotFound(), sessionID));
            CallSession collector = new CallSession(Transport, settingsStore, sessionID, snapshot.CollectorMode) { NameResolver = timer, SentinelID = snapshot.SentinelID, HubSentinelID = snapshot.HubSentinelID };
            pendingCollectors[collector.CollectorID] = collector;
            try
            {
                collector.SetSessionPersistenceStore(persistenceStore.OpenSession(sessionID, false));
                collector.PersistenceInterface.TryAddHost(collector.SampleSet, collector.Hosts, false);
                collector.SetTargetDescription(snapshot.OriginalTarget ?? snapshot.TargetDescription, snapshot.TargetIP, snapshot.TargetName);
                collector.EnsureSampleRangeLoaded(snapshot.StartTime, snapshot.EndTime, 0, -1);
            }
            finally
            {
                pendingCollectors.TryRemove(collector.CollectorID, out _);
            }
            AddPingSession(collector);
            if (joinSquad)
                AddToRunningSquad(collector, collector.GetStatus());
            return collector.CollectorID;
        }

        /// <summary>
        /// Closes the session's collector and deletes the session from the storage.
        /// </summary>
        public string DeleteSession(string sessionID)
        {
            CallSession collector = FindSessionById(sessionID);
            if (collector != null)
                CloseCollector(collector.CollectorID);
            persistenceStore?.DeleteSession(sessionID);
            persistenceStore?.SquadManager.DeleteSquadByGuid(sessionID);
            joinHandlers?.Invoke(new SessionPersistenceUpdateArgs { UpdateType = SessionPersistenceUpdateType.SessionDeleted, SessionID = sessionID });
            return sessionID;
        }

        public ISessionSnapshot[] GetAllStoredSessions()
        {
            return persistenceStore?.GetSnapshots() ?? new ISessionSnapshot[0];
        }

        public bool HasStoredSessions()
        {
            return GetAllStoredSessions().Any();
        }

        public ISessionSnapshot GetStoredSessionSnapshot(string sessionID)
        {
            return persistenceStore?.GetSnapshot(sessionID);
        }

        /// <summary>
        /// The sample sets the storage keeps of the session; those in memory when there is no storage.
        /// </summary>
        public Task<long> GetSampleCountForSession(string sessionID)
        {
            if (persistenceStore != null)
                return persistenceStore.GetSessionSizeAsync(sessionID);
            return Task.FromResult((long)(FindSessionById(sessionID)?.SampleSet.Timeline.Count ?? 0));
        }

        /// <summary>
        /// Closes the collectors of ad hoc sessions; their stored sessions go too unless ad hoc sessions are kept over time.
        /// </summary>
        public void CloseAdHocsSessions()
        {
            bool keep = settingsStore.GetServerSettings().AdHocSettings.PersistAdHocsOverTime;
            foreach (CallSession collector in collectorsByCollectorId.Values.Where(c => c.GetPersistenceMode() == SessionPersistenceMode.AdHoc).ToArray())
            {
                if (keep)
                    CloseCollector(collector.CollectorID);
                else
                    DeleteSession(collector.SessionID);
            }
        }

        /// <summary>
        /// Counts one more load of the program for each stored ad hoc session no collector serves; the ones loaded the
        /// threshold times are deleted.
        /// </summary>
        public void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true)
        {
            Task work = Task.Run(() =>
            {
                foreach (ISessionSnapshot snapshot in GetAllStoredSessions().Where(s => s.PersistenceMode == SessionPersistenceMode.AdHoc && IsSnapshotUnused(s)))
                {
                    snapshot.AdHocLoadCycles++;
                    if (snapshot.AdHocLoadCycles >= deleteThreshold)
                        DeleteSession(snapshot.SessionID);
                }
            });
            if (blocking)
                work.Wait();
        }

        public ICloudConnectSessionInfo[] GetCloudConnectSessionInfos()
        {
            return collectorsByCollectorId.Values.Select(GetSessionInfo).ToArray();
        }

        #endregion

        #region Squads

        public ISquad[] GetAllStoredSquads()
        {
            return persistenceStore?.SquadManager.GetAllSquads() ?? new ISquad[0];
        }

        public Task<ISquad[]> GetAllStoredSquadsAsync()
        {
            return Task.Run(() => GetAllStoredSquads());
        }

        public ISquad GetRunningSquad()
        {
            return currentSquad;
        }

        public Task<ISquad> GetRunningSquadAsync()
        {
            return Task.FromResult(currentSquad);
        }

        public bool IsRunningSquadUsingCustomHostValues()
        {
            return currentSquad != null && collectorsByCollectorId.Values.Any(c => c.IsUsingCustomColumnValues());
        }

        /// <summary>
        /// Closes the running squad and opens a new one; null without a session storage.
        /// </summary>
        public async Task<ISquad> StartNewSquad(string description)
        {
            await CloseDownSquadAsync();
            if (persistenceStore == null)
                return null;
            Squad squad = new Squad { Guid = Guid.NewGuid(), CreatedTimestamp = DateTime.UtcNow, Description = description };
            persistenceStore.SquadManager.SaveSquad(squad);
            leaveHandlers?.Invoke();
            await OpenSquad(squad.Guid.ToString(), true);
            SaveSummary(lastEvent);
            return currentSquad;
        }

        public void RenameSquad(string description)
        {
            if (currentSquad != null)
                RenameOtherSquad(currentSquad.Guid.ToString(), description);
        }

        public void RenameOtherSquad(string squadGuid, string description)
        {
            ISquad squad = persistenceStore?.SquadManager.GetSquadByGuid(squadGuid);
            if (squad == null)
                return;
            if (IsCurrentSquad(squad))
                squad = currentSquad;
            squad.Description = description;
            persistenceStore.SquadManager.SaveSquad(squad);
            leaveHandlers?.Invoke();
        }

        public void DeleteSquad(string squadGuid)
        {
            ISquad squad = persistenceStore?.SquadManager.GetSquadByGuid(squadGuid);
            if (squad == null)
                return;
            if (IsCurrentSquad(squad))
                CloseDownSquad();
            persistenceStore.SquadManager.DeleteSquad(squad.DbID);
            leaveHandlers?.Invoke();
        }

        public Task<OpenSquadResult> OpenSquad(string squadGuid)
        {
            return OpenSquad(squadGuid, false);
        }

        // The engine's start: the squad it ran last (ServerSettings.LastSquadGuid) runs again, or a new one when there is
        // none or it cannot be opened.
        private async Task RunLastSquadAsync()
        {
            try
            {
                string last = settingsStore.GetServerSettings().LastSquadGuid;
                if (!string.IsNullOrEmpty(last) && (await OpenSquad(last, false)).Status == OpenSquadResultStatus.Success)
                    return;
            }
            catch (Exception ex)
            {
                logMessage?.Invoke(ex.ToString());
            }
            await StartNewSquad(string.Empty);
        }

        // Loads the squad's session with its configuration and interval; it runs again if it was running, else it is paused.
        private void RestoreSession(ISquadSession squadSession)
        {
            CallSession collector = FindCollector(LoadSession(squadSession.SessionID, false));
            collector.SetConfiguration(squadSession.ConfigID);
            collector.SetTraceInterval(TimeSpan.FromMilliseconds(squadSession.TraceInterval));
            if (squadSession.RunningState == (int)CollectorStatus.Running)
                collector.Start();
            else
                collector.Pause();
            squadSessions[squadSession.SessionID] = squadSession;
        }

        // The running squad keeps the collector's session, to run again (a loaded file's: to stay paused) when the squad opens.
        private void AddToRunningSquad(CallSession collector, CollectorStatus state = CollectorStatus.Running)
        {
            if (persistenceStore == null || currentSquad == null)
                return;
            SquadSession squadSession = new SquadSession { SessionID = collector.SessionID, SquadDbID = currentSquad.DbID, ConfigID = collector.GetConfigurationID(), TraceInterval = (int)collector.GetTraceInterval().TotalMilliseconds, RunningState = (int)state };
            persistenceStore.SquadManager.SaveSquadSession(squadSession);
            squadSessions[collector.SessionID] = squadSession;
        }

        // The running squad keeps the collector's configuration, interval and state as they are now; a closed one's as they were.
        private void SaveSquadSession(CallSession collector)
        {
            if (!squadSessions.TryGetValue(collector.SessionID, out ISquadSession squadSession) || collector.GetStatus() == CollectorStatus.Closed)
                return;
            squadSession.ConfigID = collector.GetConfigurationID();
            squadSession.TraceInterval = (int)collector.GetTraceInterval().TotalMilliseconds;
            squadSession.RunningState = (int)collector.GetStatus();
            persistenceStore.SquadManager.SaveSquadSession(squadSession);
        }

        /// <summary>
        /// Closes the running squad: the squad keeps its sessions' settings and states, and the collectors and summaries
        /// close.
        /// </summary>
        public void CloseDownSquad()
        {
            ISquad squad = currentSquad;
            currentSquad = null;
            if (squad != null && persistenceStore != null)
            {
                foreach (CallSession collector in collectorsByCollectorId.Values)
                    SaveSquadSession(collector);
            }
            squadSessions.Clear();
            CloseCollectors();
            lock (pendingEvents)
            {
                foreach (PingEvent summary in pendingEvents)
                    summary.Dispose();
                pendingEvents.Clear();
            }
            lastEvent.Dispose();
            lastEvent = new PingEvent(this, true, Transport, Messages2.AllTargetsSummaryName(), Guid.NewGuid().ToString());
            if (squad != null)
                squad.IsCurrentlyRunning = false;
            PrimaryChannel?.Release();
            PrimaryChannel = null;
            pingHandlers?.Invoke();
        }

        public Task CloseDownSquadAsync()
        {
            return Task.Run(() => CloseDownSquad());
        }

        #endregion

        #region Files

        /// <summary>
        /// Loads a .pp2 file (see <see cref="SessionExporter"/>) as a new collector (with the id given, if any), reporting to
        /// the loader's progress; into the session storage too when asked, and into the running squad for a workspace.
        /// Returns the collector's id.
        /// </summary>
        public string LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newCollectorID, string targetDescription, bool bWorkspace = false, long SessionDBID = 0)
        {
            CallSession collector = new CallSession(Transport, settingsStore, string.IsNullOrEmpty(newCollectorID) ? null : newCollectorID) { NameResolver = timer };
            if (!string.IsNullOrEmpty(newCollectorID))
                collector.CollectorID = newCollectorID;
            pendingCollectors[collector.CollectorID] = collector;
            try
            {
                using (MemoryStream file = new MemoryStream(fileBytes))
                    SessionExporter.Import(collector, file, numOfSamples, FindProgressInfo(loaderID));
                if (!string.IsNullOrEmpty(targetDescription))
                    collector.OriginalTarget = targetDescription;
                ICollectorSession stored = importToDB ? CreateStoredSession(collector, collector.OriginalTarget) : null;
                if (stored != null)
                {
                    collector.SetSessionPersistenceStore(stored);
                    collector.PersistEntities(loaderID);
                    joinHandlers?.Invoke(new SessionPersistenceUpdateArgs { UpdateType = SessionPersistenceUpdateType.NewSessionPersisted, SessionID = collector.SessionID });
                }
            }
            finally
            {
                pendingCollectors.TryRemove(collector.CollectorID, out _);
                if (loaderID != null)
                    progressInfos.TryRemove(loaderID, out _);
            }
            AddPingSession(collector);
            if (bWorkspace)
                AddToRunningSquad(collector, CollectorStatus.Paused);
            return collector.CollectorID;
        }

        public string LoadPPSample(string filePath, string loaderID)
        {
            return LoadPP2(File.ReadAllBytes(filePath), loaderID, -1, false, null, null);
        }

        /// <summary>
        /// Writes the collector's sample sets of the focus range (all without one) to the stream as CSV text.
        /// </summary>
        public void SaveCsv(string collectorID, Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", TimeRange focusRange = null)
        {
            string csv = GetSession(collectorID).GetCsvString(wideFormat, dateFormat, focusRange?.GetStartTicks() ?? 0, focusRange?.GetEndTicks() ?? 0);
            using (StreamWriter writer = new StreamWriter(csvDataStream, new UTF8Encoding(false), 4096, true))
                writer.Write(csv);
        }

        #endregion
    }
}
