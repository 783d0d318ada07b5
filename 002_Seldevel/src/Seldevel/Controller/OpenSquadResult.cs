/*
 * Holds one OpenSquadResultStatus value, which stays at the enum's default until Status is set.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class OpenSquadResult : IOpenSquadResult
    {
        private OpenSquadResultStatus status;

        public OpenSquadResultStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }
    }
}
