using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using aka;
using App.Metrics;
using Archive;
using ErrorReporting;
using Remoting;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;

namespace AlertClient
{
    /// <summary>
    /// A summary of the engine: hosts of several collectors shown together; the all-targets summary holds the target of
    /// every collector. The trace events of its hosts and the changes of their collectors go out as its own events.
    /// </summary>
    public class PingEvent : RemotableService, ISummary
    {
        private readonly CloudConnectHost owner;
        private readonly List<Entry> entries = new List<Entry>();
        private readonly Dictionary<string, Action> collectorSubscriptions = new Dictionary<string, Action>();
        // The stored ids of the hosts taken out since the summary was last stored.
        private readonly List<int> removedDbIDs = new List<int>();

        public event NamedTraceHandler TraceHopEvent;
        public event HostNameResolvedHandler HostNameResolved;
        public event TargetHostChangedHandler TargetHostChanged;
        public event SummaryChangedHandler SummaryChanged;
        public event KeyValueHandler SummaryRenamed;
        public event ConfigurationChangedHandler CollectorConfigurationChanged;
        public event CollectorStatusHandler CollectorStatusChanged;
        public event TraceIntervalChangedHandler CollectorTraceIntervalChanged;

        /// <param name="owner">The engine; the all-targets summary starts with the targets of its collectors.</param>
        public PingEvent(CloudConnectHost owner, bool isAllTargets, IServerTransport transport, string description, string guid) : base(transport, nameof(ISummary))
        {
            this.owner = owner;
            IsAllTargets = isAllTargets;
            Name = description;
            UniqueID = guid;
            if (isAllTargets)
                foreach (CallSession collector in owner.GetServedCollectors().Where(c => c.TargetHost != null))
                    AddTarget(collector, collector.TargetHost, 0);
        }

        public bool IsAllTargets { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public int DbID { get; set; }
        public string ConfigurationID { get; set; }

        public List<ISummaryItem> Hosts
        {
            get
            {
                lock (entries)
                    return entries.Select(e => (ISummaryItem)new SummaryItem { CollectorID = e.Collector.CollectorID, HostID = e.HostID }).ToList();
            }
            set
            {
                foreach (ISummaryItem item in Hosts)
                    RemoveHost(item.CollectorID, item.HostID);
                foreach (ISummaryItem item in value)
                    AddHost(item.CollectorID, item.HostID);
            }
        }

        /// <summary>
        /// Stores the hosts not stored yet with the summary (its DbID) in the squad, and deletes the stored hosts taken out since.
        /// </summary>
        internal void StoreEntries(ISquadManager squads, int squadDbID)
        {
            lock (entries)
            {
                foreach (Entry entry in entries.Where(e => e.DbID == 0))
                {
                    SquadSummaryEntry stored = new SquadSummaryEntry { SummaryDbID = DbID, SquadDbID = squadDbID, SessionID = entry.Collector.SessionID, HostID = entry.HostID };
                    squads.SaveSquadSummaryEntry(stored);
                    entry.DbID = stored.DbID;
                }
                removedDbIDs.ForEach(squads.DeleteSummaryEntries);
                removedDbIDs.Clear();
            }
        }

        public void SetConfigID(string configID)
        {
            ConfigurationID = configID;
            SummaryChanged?.Invoke(new SummaryChangedEventArgs { Summary = this });
        }

        public Task SetConfigIDAsync(string configID)
        {
            SetConfigID(configID);
            return Task.CompletedTask;
        }

        public void AddHost(string collectorID, int hostID)
        {
            CallSession collector = owner.GetCollectorByID(collectorID) as CallSession ?? throw new InvalidOperationException(Messages2.CollectorNotFoundPrefix() + collectorID + Messages2.CollectorNotFoundSuffix());
            AddTarget(collector, collector.GetHost(hostID), 0);
        }

        /// <summary>
        /// Adds the collector's host (once), with its id in the storage (0 for none yet).
        /// </summary>
        public void AddTarget(CallSession collector, IHost host, int dbID)
        {
            if (host == null)
                return;
            lock (entries)
            {
                if (entries.Any(e => e.Collector == collector && e.HostID == host.HostID))
                    return;
                Entry entry = new Entry { Collector = collector, HostID = host.HostID, DbID = dbID, Events = collector.GetHostEvents(host.HostID) };
                entry.TraceHop = args => TraceHopEvent?.Invoke(collector.CollectorID, args);
                entry.HostNameChanged = args => HostNameResolved?.Invoke(args);
                entry.Events.TraceHop += entry.TraceHop;
                entry.Events.HostNameChanged += entry.HostNameChanged;
                entries.Add(entry);
                if (!collectorSubscriptions.ContainsKey(collector.CollectorID))
                    collectorSubscriptions[collector.CollectorID] = Follow(collector);
            }
            SummaryChanged?.Invoke(new SummaryChangedEventArgs { Summary = this });
        }

        // Passes on the collector's changes; returns what stops that.
        private Action Follow(CallSession collector)
        {
            TargetHostChangedHandler targetChanged = args => TargetHostChanged?.Invoke(args);
            ConfigurationChangedHandler configurationChanged = args => CollectorConfigurationChanged?.Invoke(args);
            CollectorStatusListener statusChanged = args => CollectorStatusChanged?.Invoke(args);
            TraceIntervalChangedHandler intervalChanged = args => CollectorTraceIntervalChanged?.Invoke(args);
            collector.TargetHostChanged += targetChanged;
            collector.ConfigurationChanged += configurationChanged;
            collector.StatusChanged += statusChanged;
            collector.TraceIntervalChanged += intervalChanged;
            return () =>
            {
                collector.TargetHostChanged -= targetChanged;
                collector.ConfigurationChanged -= configurationChanged;
                collector.StatusChanged -= statusChanged;
                collector.TraceIntervalChanged -= intervalChanged;
            };
        }

        public void RemoveHost(string collectorID, int hostID)
        {
            Remove(e => e.Collector.CollectorID == collectorID && e.HostID == hostID);
        }

        public void RemoveAllHostsFromSession(string sessionID)
        {
            Remove(e => e.Collector.SessionID == sessionID);
        }

        private void Remove(Func<Entry, bool> match)
        {
            lock (entries)
            {
                Entry[] removed = entries.Where(match).ToArray();
                if (removed.Length == 0)
                    return;
                foreach (Entry entry in removed)
                {
                    entry.Events.TraceHop -= entry.TraceHop;
                    entry.Events.HostNameChanged -= entry.HostNameChanged;
                    entries.Remove(entry);
                }
                removedDbIDs.AddRange(removed.Select(e => e.DbID).Where(id => id != 0));
                foreach (string collectorID in removed.Select(e => e.Collector.CollectorID).Distinct().Where(id => entries.All(e => e.Collector.CollectorID != id)))
                {
                    collectorSubscriptions[collectorID]();
                    collectorSubscriptions.Remove(collectorID);
                }
            }
            SummaryChanged?.Invoke(new SummaryChangedEventArgs { Summary = this });
        }

        public void SetName(string NewName)
        {
            Name = NewName;
            SummaryRenamed?.Invoke(UniqueID, NewName);
        }

        public bool AnyRequireEntireDataAggregation()
        {
            lock (entries)
                return entries.Any(e => e.Collector.RequiresEntireDataAggregation());
        }

        public override void Dispose()
        {
            Remove(e => true);
            base.Dispose();
        }

        private class Entry
        {
            public CallSession Collector;
            public int HostID;
            public int DbID;
            public IHostEvents Events;
            public TraceEventHandler TraceHop;
            public HostNameResolvedHandler HostNameChanged;
        }
    }
}
