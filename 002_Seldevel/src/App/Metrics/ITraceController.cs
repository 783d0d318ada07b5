/*
 * Contract for running and querying traces: traces start through a plain or a bool-returning try
 * form and stop by long id, while their data source, summaries, state and window checks are
 * exposed to callers. Trace events reach listeners through a subscribe and unsubscribe pair
 * carrying TimeRangeEventArgs.
 */
using System;
using System.Collections.Generic;
using AlertClient;
using Caching;
using ErrorReporting;
using IcmpSockets;
using Seldevel.Controller;
using Seldevel.Model;

namespace App.Metrics
{
    public interface ITraceController
    {
        ITraceDataSource GetDataSource(long traceId);

        List<TraceSummary> GetTraceSummaries(long traceId, TimeSpan span);

        void StopTrace(long traceId);

        bool TryStartTrace(string host, int count);

        /// <summary>
        /// Besides the int trace ids it returns, it fills a count and a long total through out
        /// parameters.
        /// </summary>
        List<int> GetTraceIds(ICollectorSession session, DateTime start, DateTime end, out int count, out long total);

        TraceReport BuildReport(IEnumerable<TimedEntry> entries, NetworkHost host, DateTime time);

        /// <summary>
        /// Takes a Func&lt;CollectorStatus&gt; rather than a status value, so the controller can
        /// read the current status each time it invokes the function.
        /// </summary>
        void StartTrace(string host, DateTime start, TimeSpan interval, MonitoredSampleSet samples, Hosts hosts, Func<CollectorStatus> getStatus);

        TraceState GetTraceState();

        void SetTraceState(TraceState state);

        bool IsWithinWindow(ICollectorSession session, DateTime start, DateTime end, DateTime time);

        void SubscribeTraceEvents(EventHandler<TimeRangeEventArgs> handler);

        void UnsubscribeTraceEvents(EventHandler<TimeRangeEventArgs> handler);

        void SetStartTime(DateTime start);

        void AddTraceSummary(TraceSummary summary);
    }
}
