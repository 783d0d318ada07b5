using System.Reflection;

namespace Seldevel.Alerts
{    
    /// <summary>
    /// This is a data-only object class that represents an SessionHostAlertBinding entry, which links a
    /// SessionID:HostID pair to an alert ID.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class SessionHostAlertBinding
    {
        private int m_ID;
        private int m_AlertID;
        private string m_SessionID;
        private int m_HostID;

        public int ID { get => m_ID; set => m_ID = value; }
        public int AlertID { get => m_AlertID; set => m_AlertID = value; }
        public string SessionID { get => m_SessionID; set => m_SessionID = value; }
        public int HostID { get => m_HostID; set => m_HostID = value; }

        /// <summary>
        /// Leaves SessionID null and both IDs zero, for callers that set the properties afterwards.
        /// </summary>
        public SessionHostAlertBinding ()
        {
        }

        /// <summary>
        /// Stores the values as given, with no check on the IDs or on a null SessionID.
        /// </summary>
        public SessionHostAlertBinding (int id, int alertID, string sessionID, int hostID)
        {
            this.ID = id;
            this.AlertID = alertID;
            this.SessionID = sessionID;
            this.HostID = hostID;
        }
    }
}
