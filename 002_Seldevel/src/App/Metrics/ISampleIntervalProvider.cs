/*
 * Returns hop samples for one trace and host between two times, and gets or sets a TimeSpan
 * interval.
 */
using System;
using System.Collections.Generic;
using ErrorReporting;

namespace App.Metrics
{
    public interface ISampleIntervalProvider
    {
        List<IHopData> GetSamplesBetween(long traceId, long hostId, DateTime start, DateTime end);

        TimeSpan GetInterval();

        void SetInterval(TimeSpan interval);
    }
}
