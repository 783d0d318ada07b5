using System;
using System.Diagnostics;

namespace IcmpSockets
{
    /// <summary>
    /// The monotonic clock probes are timed with, in TimeSpan ticks (differences go to TimeSpan.FromTicks).
    /// </summary>
    public static class Clock2
    {
        public static long GetTimestamp()
        {
            return Stopwatch.GetElapsedTime(0).Ticks;
        }
    }
}
