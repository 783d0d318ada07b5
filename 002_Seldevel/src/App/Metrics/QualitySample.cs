/*
 * One timed reading with its value, covered duration and change from the previous reading.
 */
using System;

namespace App.Metrics
{
    public class QualitySample
    {
        public DateTime Time;

        public TimeSpan Duration;

        public float Value;

        public float Deviation;

        public bool HasPrevious;
    }
}
