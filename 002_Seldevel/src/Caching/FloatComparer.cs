using System;

namespace Caching
{
    /// <summary>
    /// Latency values: measured ones are 0 or more; the negative ones mark a sample without a measure.
    /// </summary>
    public static class FloatComparer
    {
        /// <summary>
        /// The probe got no reply.
        /// </summary>
        public const float Loss = -1f;

        /// <summary>
        /// No value for the host in the sample.
        /// </summary>
        public const float Missing = -2f;

        /// <summary>
        /// The trace stopped before this sample set: it marks a gap, not a measurement.
        /// </summary>
        public const float Gap = -3f;

        public static bool IsLoss(float value)
        {
            return value == Loss;
        }

        /// <summary>
        /// Not a measured latency: missing, lost or another negative mark.
        /// </summary>
        public static bool IsMissing(float value)
        {
            return value < 0f;
        }

        public static bool AreEqual(float first, float second, float tolerance)
        {
            return first == second || Math.Abs(first - second) <= tolerance || (float.IsNaN(first) && float.IsNaN(second));
        }
    }
}
