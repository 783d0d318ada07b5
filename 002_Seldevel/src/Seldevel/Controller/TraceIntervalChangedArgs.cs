/*
 * Holds a collector ID and a trace interval as a TimeSpan.
 */
using System;
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class TraceIntervalChangedArgs : ITraceIntervalChangedArgs
    {
        private string collectorId;

        /// <summary>
        /// TimeSpan.Zero until set; zero and negative values are not rejected.
        /// </summary>
        private TimeSpan interval;

        public string CollectorID
        {
            get
            {
                return collectorId;
            }
            set
            {
                collectorId = value;
            }
        }

        public TimeSpan Interval
        {
            get
            {
                return interval;
            }
            set
            {
                interval = value;
            }
        }
    }
}
