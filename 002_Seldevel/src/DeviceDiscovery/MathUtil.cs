using System;

namespace DeviceDiscovery
{
    public static class MathUtil
    {
        /// <summary>
        /// The value rounded to the given number of decimals.
        /// </summary>
        public static double A(double value, int decimals)
        {
            return Math.Round(value, decimals);
        }
    }
}
