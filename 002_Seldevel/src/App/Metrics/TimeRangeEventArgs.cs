/*
 * Event data carrying the start and end times of a range.
 */
using System;

namespace App.Metrics
{
    public class TimeRangeEventArgs : EventArgs
    {
        public DateTime StartTime;
        public DateTime EndTime;
    }
}
