using System;

namespace FileWatch
{
    public static class FileSizeFormatter
    {
        static readonly string[] Units = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>
        /// The size in the largest unit (of 1024) that keeps it at 1 or more, e.g. "1.5 MB" with separator " ".
        /// </summary>
        public static string ToFullByteWithSuffix(long bytes, int decimals, string separator)
        {
            double value = bytes;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString(unit == 0 ? "F0" : "F" + decimals) + separator + Units[unit];
        }
    }
}
