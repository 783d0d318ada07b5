/*
 * Samples sorted by timestamp, allowing at most one sample per exact time.
 */
using System;
using System.Collections.Generic;

namespace App.Metrics
{
    public class SampleList : SortedList<DateTime, QualitySample>
    {
    }
}
