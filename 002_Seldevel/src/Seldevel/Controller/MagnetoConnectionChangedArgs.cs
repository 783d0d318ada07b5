/*
 * Holds one Connected flag, false until set, stored and returned with no checks.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class MagnetoConnectionChangedArgs : IMagnetoConnectionChangedArgs
    {
        private bool connected;

        public bool Connected
        {
            get
            {
                return connected;
            }
            set
            {
                connected = value;
            }
        }
    }
}
