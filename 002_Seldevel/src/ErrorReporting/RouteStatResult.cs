using Remoting;
using Seldevel.Model;

namespace ErrorReporting
{
    /// <summary>
    /// The statistics of the collector a web statistics request names.
    /// </summary>
    [ConstructClass(ConstructType.CacheFromAnywhere)]
    public class RouteStatResult : TraceStatResult
    {
        public string ID { get; set; }

        public IRouteHostStats Stats { get; set; }
    }
}
