using System;
using Remoting;
using Seldevel.Model;


namespace IcmpSockets {
    [ConstructClass (ConstructType.CacheFromAnywhere)]
    public class TraceEventData : ITraceEventArgs {
        private string collectorId;
        private int hostId;
        private DateTime traceDate;
        private int[] routeHosts;
        private string routeSignature;
        public string CollectorId { get { return collectorId; } set { collectorId = value; } }

        public int HostID { get { return hostId; } set { hostId = value; } }

        public DateTime TraceDate { get { return traceDate; } set { traceDate = value; } }

        public int[] RouteHosts { get { return routeHosts; } set { routeHosts = value; } }

        public string RouteSignature { get { return routeSignature; } set { routeSignature = value; } }
    }
}
