/*
 * Holds client sync bookkeeping: two string-keyed maps of last message IDs, a list of sentinel
 * infos and the last exception bundle ID. Each property hands out its backing field directly. A
 * caller that edits a returned dictionary or list changes this object's state, and a setter swaps
 * in a whole new collection.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seldevel.Controller
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class MagHubClientSettings
    {
        /// <summary>
        /// The collections start empty, so a new instance returns usable objects until a setter
        /// assigns null.
        /// </summary>
        private Dictionary<string, long> m_magnetoLastMessageIDs = new Dictionary<string, long>();
        private Dictionary<string, long> m_sentinelLastMessageIDs = new Dictionary<string, long>();
        private List<ClientSentinelInfo> m_sentinelInfos = new List<ClientSentinelInfo>();
        /// <summary>
        /// Starts at 0 until a caller records a bundle ID.
        /// </summary>
        private long m_lastSentinelExceptionBundleID = 0;

        public Dictionary<string, long> MagnetoLastMessageIDs
        {
            get { return m_magnetoLastMessageIDs; }
            set { m_magnetoLastMessageIDs = value; }
        }
        public Dictionary<string, long> SentinelLastMessageIDs
        {
            get { return m_sentinelLastMessageIDs; }
            set { m_sentinelLastMessageIDs = value; }
        }
        public List<ClientSentinelInfo> SentinelInfos
        {
            get { return m_sentinelInfos; }
            set { m_sentinelInfos = value; }
        }
        public long LastSentinelExceptionBundleID
        {
            get { return m_lastSentinelExceptionBundleID; }
            set { m_lastSentinelExceptionBundleID = value; }
        }
    }
}
