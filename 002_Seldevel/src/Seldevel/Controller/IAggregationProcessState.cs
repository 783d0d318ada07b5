/*
 * Carries one bool, Started, as Member 1 describing the aggregation process.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface IAggregationProcessState
    {
        [Member(1)]
        bool Started { get; set; }
    }
}
