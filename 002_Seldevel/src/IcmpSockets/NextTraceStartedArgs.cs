/*
 * Plain data holder for a newly started trace: start time, duration, a trace key string and a
 * sample count, each a get/set property over its own field. Nothing is computed or validated, so
 * receivers see exactly what the sender assigned.
 */
using System;
using System.Runtime.CompilerServices;
using Remoting;
using Seldevel.Model;


namespace IcmpSockets {
    [ConstructClass (ConstructType.CacheFromAnywhere)]
    public class NextTraceStartedArgs : INextTraceStartedEventArgs {
        private DateTime startTime;
        private TimeSpan duration;
        private string traceKey;
        private int sampleCount;
        public DateTime StartTime {
            get { return this.startTime; }
            set { this.startTime = value; }
        }

        public TimeSpan Duration { get { return this.duration; } set { this.duration = value; } }

        public string TraceKey { get { return this.traceKey; } set { this.traceKey = value; } }

        public int SampleCount { get { return this.sampleCount; } set { this.sampleCount = value; } }
    }
}
