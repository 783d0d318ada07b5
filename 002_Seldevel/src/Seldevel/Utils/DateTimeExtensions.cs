using System;

namespace Seldevel.Utils
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The time cut down to a whole multiple of the period (in ticks), e.g. 10:07:33 to 10:05:00 for five minutes.
        /// </summary>
        public static DateTime FloorToWholePeriod(this DateTime time, long periodTicks)
        {
            return new DateTime(time.Ticks - time.Ticks % periodTicks, time.Kind);
        }
    }
}
