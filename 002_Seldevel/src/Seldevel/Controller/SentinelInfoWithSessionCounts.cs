/*
 * Pairs a ClientSentinelInfo with two session counts. Nothing here checks that AssociatedSessions
 * stays within AllSessions.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class SentinelInfoWithSessionCounts : ISentinelInfoWithSessionCounts
    {
        private int allSessions;

        private int associatedSessions;

        private ClientSentinelInfo info;

        public int AllSessions
        {
            get
            {
                return allSessions;
            }
            set
            {
                allSessions = value;
            }
        }

        public int AssociatedSessions
        {
            get
            {
                return associatedSessions;
            }
            set
            {
                associatedSessions = value;
            }
        }

        public ClientSentinelInfo Info
        {
            get
            {
                // Returns the stored reference, so changes made through it show here too;
                // ClientSentinelInfo.Clone gives a separate copy.
                return info;
            }
            set
            {
                info = value;
            }
        }
    }
}
