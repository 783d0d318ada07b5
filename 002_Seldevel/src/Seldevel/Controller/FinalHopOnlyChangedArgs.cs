/*
 * Holds a collector ID and a FinalHopOnly flag. The flag is false until set, so an object left
 * unset reads as the option being off.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class FinalHopOnlyChangedArgs : IFinalHopOnlyChangedArgs
    {
        private string collectorId;

        private bool finalHopOnly;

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

        public bool FinalHopOnly
        {
            get
            {
                return finalHopOnly;
            }
            set
            {
                finalHopOnly = value;
            }
        }
    }
}
