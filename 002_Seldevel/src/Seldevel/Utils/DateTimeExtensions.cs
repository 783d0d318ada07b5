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

        /// <summary>
        /// The time raised to a whole multiple of the period (in ticks), e.g. 10:07:33 to 10:10:00 for five minutes.
        /// </summary>
        public static DateTime CeilToWholePeriod(this DateTime time, long periodTicks)
        {
            long rest = time.Ticks % periodTicks;
            return rest == 0 ? time : new DateTime(time.Ticks - rest + periodTicks, time.Kind);
        }

        /// <summary>
        /// The milliseconds from 1970-01-01 (UTC) to the time.
        /// </summary>
        public static long ToUnixTime(this DateTime time)
        {
            return (long)(time.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
        }

        /// <summary>
        /// The UTC time the given milliseconds after 1970-01-01.
        /// </summary>
        public static DateTime FromUnixTime(this long milliseconds)
        {
            return DateTime.UnixEpoch.AddMilliseconds(milliseconds);
        }
    }
}
