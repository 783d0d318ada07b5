/*
 * Holds one integer State, 0 until set, stored and returned unchanged.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class MagnetoClientConnectionChangedArgs : IMagnetoClientConnectionChangedArgs
    {
        private int state;

        public int State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }
    }
}
