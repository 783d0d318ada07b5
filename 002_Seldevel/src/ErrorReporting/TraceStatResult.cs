using Remoting;

namespace ErrorReporting
{
    /// <summary>
    /// The answer to one web statistics request of a server; the kinds of result derive from it.
    /// </summary>
    [ConstructClass(ConstructType.CacheFromAnywhere)]
    public class TraceStatResult
    {
    }
}
