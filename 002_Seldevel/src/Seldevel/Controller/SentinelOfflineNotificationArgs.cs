/*
 * Carries a sentinel ID and a session ID as longs, a message text and an IsConfigured flag, all
 * stored as given.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class SentinelOfflineNotificationArgs : ISentinelOfflineNotificationArgs
    {
        private long sentinelId;

        /// <summary>
        /// Numeric here, while CollectorSessionData keeps its session ID as a string.
        /// </summary>
        private long sessionId;

        private string message;

        private bool isConfigured;

        public long SentinelID
        {
            get
            {
                return sentinelId;
            }
            set
            {
                sentinelId = value;
            }
        }

        public long SessionID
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

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }

        public bool IsConfigured
        {
            get
            {
                return isConfigured;
            }
            set
            {
                isConfigured = value;
            }
        }
    }
}
