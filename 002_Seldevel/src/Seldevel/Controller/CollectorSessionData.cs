/*
 * Pairs a collector ID with a session ID. Both are strings that stay null until set, and the
 * properties add no logic.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class CollectorSessionData : ICollectorSessionData
    {
        private string collectorId;

        private string sessionId;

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

        public string SessionID
        {
            get
            {
                return sessionId;
            }
            set
            {
                sessionId = value;
            }
        }
    }
}
