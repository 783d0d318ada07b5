/*
 * Pairs a sentinel's unique ID string with an IsOnline flag. The ID stays null and the flag false
 * until set, and the properties add no logic.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class MagnetoSentinelOnlineStatusChangedArgs : IMagnetoSentinelOnlineStatusChangedArgs
    {
        private string sentinelUniqueId;

        private bool isOnline;

        public string SentinelUniqueID
        {
            get
            {
                return sentinelUniqueId;
            }
            set
            {
                sentinelUniqueId = value;
            }
        }

        public bool IsOnline
        {
            get
            {
                return isOnline;
            }
            set
            {
                isOnline = value;
            }
        }
    }
}
