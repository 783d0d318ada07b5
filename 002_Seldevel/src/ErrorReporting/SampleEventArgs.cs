/*
 * Event data for one sample: its index, its host, a status byte, a latency and whether it starts a
 * trace. Every property is publicly settable and none is validated.
 */
using System;


namespace ErrorReporting {
    public class SampleEventArgs : EventArgs {
        private int sampleIndex;
        public int SampleIndex { get { return sampleIndex; } set { sampleIndex = value; } }

        private HostAddress host;
        public HostAddress Host { get { return host; } set { host = value; } }

        private byte status;
        public byte Status { get { return status; } set { status = value; } }

        private float latency;
        public float Latency { get { return latency; } set { latency = value; } }

        private bool isTraceStart;
        public bool IsTraceStart { get { return isTraceStart; } set { isTraceStart = value; } }
    }
}
