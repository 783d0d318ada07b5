using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using aka;
using Seldevel.Model;
using Seldevel.Persistence;

namespace AlertClient
{
    public partial class CloudConnectHost
    {
        internal CallSession[] GetServedCollectors()
        {
            return collectorsByCollectorId.Values.ToArray();
        }

        private PingEvent[] GetAllSummaries()
        {
            lock (pendingEvents)
                return new[] { lastEvent }.Concat(pendingEvents).ToArray();
        }

        private PingEvent GetSummary(string summaryUniqueID)
        {
            return GetAllSummaries().FirstOrDefault(s => s.UniqueID == summaryUniqueID) ?? throw new InvalidOperationException(string.Format(Messages2.SummaryNotFound(), summaryUniqueID));
        }

        public ISummary GetAllTargetsSummary()
        {
            return lastEvent;
        }

        public ISummary CreateNewSummary(string description)
        {
            PingEvent summary = new PingEvent(this, false, Transport, description, Guid.NewGuid().ToString());
            SaveSummary(summary);
            lock (pendingEvents)
                pendingEvents.Add(summary);
            summary.SummaryChanged += OnSummaryChanged;
            summary.SummaryRenamed += OnSummaryKeyValue;
            pingHandlers?.Invoke();
            return summary;
        }

        /// <summary>
        /// A new summary named with the first number no summary's name has yet.
        /// </summary>
        public ISummary CreateNewSummaryAutoNamed()
        {
            HashSet<string> names = new HashSet<string>(GetAllSummaries().Select(s => s.Name));
            int number = 1;
            while (names.Contains(string.Format(Messages2.NumberedSummaryName(), number)))
                number++;
            return CreateNewSummary(string.Format(Messages2.NumberedSummaryName(), number));
        }

        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            return GetAllSummaries().Select(s => (ISummaryDetails)new SummaryDetails
            {
                IsAllTargets = s.IsAllTargets,
                UniqueID = s.UniqueID,
                Name = s.Name,
                DbID = s.DbID,
                ConfigurationID = s.ConfigurationID,
                Hosts = s.Hosts
            }).ToList();
        }

        public ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            return GetAllSummaries().FirstOrDefault(s => s.UniqueID == summaryUniqueID);
        }

        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID)
        {
            GetSummary(summaryUniqueID).AddHost(collectorID, hostID);
        }

        public void RenameSummary(string summaryName, string summaryUniqueID)
        {
            GetSummary(summaryUniqueID).SetName(summaryName);
        }

        /// <summary>
        /// Deletes the summary, from the running squad too; the all-targets summary stays.
        /// </summary>
        public void DeleteSummary(string summaryUniqueID)
        {
            PingEvent summary = GetSummary(summaryUniqueID);
            if (summary.IsAllTargets)
                return;
            lock (pendingEvents)
                pendingEvents.Remove(summary);
            if (summary.DbID != 0)
                persistenceStore?.SquadManager.DeleteSummary(summary.DbID);
            summary.Dispose();
            pingHandlers?.Invoke();
        }

        public void DeleteAllSummaries()
        {
            foreach (PingEvent summary in GetAllSummaries().Where(s => !s.IsAllTargets))
                DeleteSummary(summary.UniqueID);
        }

        public Task<string[]> GetSummaryIdsForCollector(string collectorId, int hostId)
        {
            return Task.FromResult(GetAllSummaries().Where(s => s.Hosts.Any(h => h.CollectorID == collectorId && h.HostID == hostId)).Select(s => s.UniqueID).ToArray());
        }

        // A host joined or left the summary: the running squad keeps it so.
        private void OnSummaryChanged(ISummaryChangedEventArgs args)
        {
            SaveSummary((PingEvent)args.Summary);
        }

        // The summary (key: its id) was renamed (value).
        private void OnSummaryKeyValue(string key, string value)
        {
            PingEvent summary = GetAllSummaries().FirstOrDefault(s => s.UniqueID == key);
            if (summary != null)
                SaveSummary(summary);
            pingHandlers?.Invoke();
        }

        /// <summary>
        /// Stores the summary and its hosts with the running squad, when there is one.
        /// </summary>
        private void SaveSummary(PingEvent summary)
        {
            if (persistenceStore == null || currentSquad == null)
                return;
            SquadSummary stored = new SquadSummary
            {
                DbID = summary.DbID,
                IsAllTargets = summary.IsAllTargets,
                Guid = Guid.Parse(summary.UniqueID),
                SquadDbID = currentSquad.DbID,
                Description = summary.Name
            };
            persistenceStore.SquadManager.SaveSquadSummary(stored);
            summary.DbID = stored.DbID;
            summary.StoreEntries(persistenceStore.SquadManager, currentSquad.DbID);
        }
    }
}
