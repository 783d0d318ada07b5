/*
 * Pairs a string unique ID, a sentinel ID and a session ID with a MagnetoSessionSyncState value.
 * Each property reads or writes its field without checks.
 */
using System.Reflection;
using MagHubShared.SessionSyncState;
using Newtonsoft.Json;


namespace Seldevel.Controller
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class MagnetoSessionSyncStateEntry
    {
        /// <summary>
        /// These fields stay null or 0 until the setters assign them.
        /// </summary>
        private string m_magnetoUniqueID;
        private long m_sentinelID;
        private long m_sessionID;
        private MagnetoSessionSyncState m_sessionSyncState;

        public string MagnetoUniqueID
        {
            get { return m_magnetoUniqueID; }
            set { m_magnetoUniqueID = value; }
        }
        public long SentinelID
        {
            get { return m_sentinelID; }
            set { m_sentinelID = value; }
        }
        public long SessionID
        {
            get { return m_sessionID; }
            set { m_sessionID = value; }
        }
        public MagnetoSessionSyncState SessionSyncState
        {
            get { return m_sessionSyncState; }
            set { m_sessionSyncState = value; }
        }
    }
}
