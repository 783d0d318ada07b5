/*
 * Exposes a read-only sample count, a query for one trace's hop samples between two times, and
 * Reset.
 */
using System;
using System.Collections.Generic;
using ErrorReporting;

namespace App.Metrics
{
    public interface ITraceDataSource
    {
        long SampleCount { get; }

        List<IHopData> GetSamples(long traceId, DateTime start, DateTime end);

        void Reset();
    }
}
