using System;

namespace Utils
{
    /// <summary>
    /// The wall clock the program reads its times from.
    /// </summary>
    public static class Clock
    {
        public static DateTime Now => DateTime.Now;

        public static DateTime UtcNow => DateTime.UtcNow;
    }
}
