/*
 * Holds a single Started flag that is false until set; the property reads and writes its private
 * field with no checks or side effects.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class AggregationProcessState : IAggregationProcessState
    {
        private bool started;

        public bool Started
        {
            get
            {
                return started;
            }
            set
            {
                started = value;
            }
        }
    }
}
