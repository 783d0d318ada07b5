using System;
using System.Collections.Generic;

namespace App.Metrics
{
    internal class SampleList : SortedList<DateTime, QualitySample>
    {
    }
}
