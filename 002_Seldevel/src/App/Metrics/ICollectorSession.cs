/*
 * Contract for one collector's session: paired getters and setters hold its name, host name, host
 * filter, filter label, start and end offsets, record count and its collector, persistence and
 * dynamic DNS modes, while Subscribe and Unsubscribe pairs attach completion and record listeners.
 * Most data methods take a MonitoredSampleSet together with a Hosts value and store or read hops
 * and timed samples for it, by sequence number, position range or time range. Start, Pause and
 * Flush drive the session, and GetIsRunning and GetIsPaused report on it. Exception bundles are
 * recorded against a long id and can be listed, dismissed or cleared.
 */
using System;
using System.Collections.Generic;
using AlertClient;
using Caching;
using ErrorReporting;
using IcmpSockets;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;

namespace App.Metrics
{
    /// <summary>
    /// The session storage of one collector (AlertClient.CallSession): what it is handed of the trace, and what it loads
    /// back. Annotations.Session keeps nothing; 008's SessionStore keeps it on disk (008 names this ISessionStore and the
    /// MonitoredSampleSet its Collector). What the collector calls, with 008's names: RecordEvent = SaveHost, Attach =
    /// UpdateHost, AssignHosts = SaveTargetHost, RecordHop = SaveRoute, AddSample = SaveSample, ApplyFilter = save a comment,
    /// ExportHops = EnsureSamplesLoaded, GetSamplesInRange = LoadSamples, CopyHops = DeleteSamples, UpdateProgress = SaveAll.
    /// </summary>
    public interface ICollectorSession
    {
        /// <summary>
        /// The handler receives completed ids, failed ids, a count and errors, as laid out by
        /// CompletionHandler.
        /// </summary>
        void SubscribeCompletion(CompletionHandler handler);

        void UnsubscribeCompletion(CompletionHandler handler);

        long GetRecordCount();

        string GetSessionName();

        void SetSessionName(string name);

        long GetStartOffset();

        void SetRecordCount(long count);

        string GetHostFilter();

        void SetFilterLabel(string label);

        long GetEndOffset();

        void SetEndOffset(long offset);

        string GetFilterLabel();

        void SetHostFilter(string filter);

        CollectorMode GetCollectorMode();

        void SetCollectorMode(CollectorMode mode);

        SessionPersistenceMode GetPersistenceMode();

        /// <summary>
        /// The two SubscribeRecord overloads differ only in the delegate: a parameterless lambda
        /// binds to this Action form, while a lambda taking one TimedEntry binds to the
        /// Action&lt;TimedEntry&gt; form below.
        /// </summary>
        void SubscribeRecord(Action handler);

        void UnsubscribeRecord(Action handler);

        void SubscribeRecord(Action<TimedEntry> handler);

        void UnsubscribeRecord(Action<TimedEntry> handler);

        void SetPersistenceMode(SessionPersistenceMode mode);

        /// <summary>
        /// replace defaults to true whenever a caller leaves it out.
        /// </summary>
        bool TryAddHost(MonitoredSampleSet samples, Hosts hosts, bool replace = true);

        DynamicDnsMode GetDynamicDnsMode();

        void SetDynamicDnsMode(DynamicDnsMode mode);

        void ApplyAutoRefresh(bool enabled);

        bool GetIsRunning();

        int GetHopLimit();

        string GetHostName();

        void SetHostName(string hostName);

        void UpdateProgress(MonitoredSampleSet samples, Hosts hosts, ProgressInfo progress);

        void Start();

        void RecordHop(CachedEntry entry, MonitoredSampleSet samples, Hosts hosts);

        void RecordEvent(NetworkHost host, MonitoredSampleSet samples, Hosts hosts);

        /// <summary>
        /// Unlike AddSample below, this call carries an explicit long sequence for the entry.
        /// </summary>
        void RecordSample(TimedEntry entry, MonitoredSampleSet samples, Hosts hosts, long sequence);

        void AddSample(TimedEntry entry, MonitoredSampleSet samples, Hosts hosts);

        void SkipTo(long position);

        /// <summary>
        /// Selects by long start and end positions and caps the result at maxCount, returning an
        /// array; GetSamplesInRange below selects by DateTime instead and returns a List.
        /// </summary>
        TimedEntry[] GetSamples(MonitoredSampleSet samples, Hosts hosts, long start, long end, int maxCount);

        List<TimedEntry> GetSamplesInRange(MonitoredSampleSet samples, Hosts hosts, DateTime start, DateTime end);

        /// <summary>
        /// Both ends of the time range come back through out parameters, so a caller declares two
        /// DateTime variables to receive them.
        /// </summary>
        void GetTimeRange(MonitoredSampleSet samples, Hosts hosts, out DateTime start, out DateTime end);

        void ClearHost(MonitoredSampleSet samples, Hosts hosts);

        /// <summary>
        /// GetHop picks one hop by sequence, GetHopAt picks one by time, and GetHops takes a count
        /// instead of a range.
        /// </summary>
        CachedEntry GetHop(MonitoredSampleSet samples, Hosts hosts, long sequence);

        List<CachedEntry> GetHops(MonitoredSampleSet samples, Hosts hosts, int count);

        void ExportHops(MonitoredSampleSet samples, Hosts hosts, DateTime start, DateTime end, int first, int count);

        /// <summary>
        /// Takes only the Hosts value, with no MonitoredSampleSet, unlike ClearHost above.
        /// </summary>
        void RemoveHost(Hosts hosts);

        CachedEntry GetHopAt(MonitoredSampleSet samples, Hosts hosts, DateTime time);

        void CopyHops(MonitoredSampleSet samples, Hosts hosts, DateTime start, DateTime end);

        void ApplyFilter(Comment comment);

        /// <summary>
        /// Record ids here are int, while RecordException and Dismiss use long ids.
        /// </summary>
        void DeleteRecord(int id);

        void SetTimeout(int timeout);

        void Flush();

        void Pause();

        bool GetIsPaused();

        void Attach(NetworkHost host);

        ITraceController GetController();

        void AssignHosts(Hosts hosts);

        void RecordException(long id, ExceptionBundle bundle);

        List<ExceptionBundle> GetExceptions();

        void ClearExceptions();

        void Dismiss(long id);

        bool GetHasErrors();

        void Rename(string name);

        void SetRange(string name, long start, long end);

        /// <summary>
        /// These two checks take the sample set without a Hosts value; HasHops asks about a time
        /// window, HasHop about one sequence number.
        /// </summary>
        bool HasHops(MonitoredSampleSet samples, DateTime start, DateTime end);

        bool HasHop(MonitoredSampleSet samples, long sequence);

        long GetTotalCount();
    }
}
