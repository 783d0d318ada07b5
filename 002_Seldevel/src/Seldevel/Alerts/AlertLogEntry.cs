using System;
using System.Reflection;
using Remoting;

namespace Seldevel.Alerts
{
    /// <summary>
    /// This class is a data-only object representing an alert history item stored as a log entry.
    /// It is only valuable when bundled with the original alert record and configuration.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [ConstructClass(ConstructType.Remotable)]
    public class AlertLogEntry : IAlertLogEntry
    {
        /// <summary>
        /// The ID fields link this entry to alert, action and condition configs by ID only.
        /// Displaying an entry therefore needs those configs looked up separately.
        /// </summary>
        private int m_ID;
        private int m_AlertID;
        private int m_AlertActionID;
        private int m_AlertConditionID;
        private string m_SessionID;
        private int m_HostID;
        /// <summary>
        /// Stored as given with no conversion, so whether it is local or UTC depends on the code
        /// that writes it.
        /// </summary>
        private DateTime m_Timestamp;
        private ConditionTriggeredState m_ConditionState;
        private string m_ActionDesc;

        public int ID { get => m_ID; set => m_ID = value; }
        public int AlertID { get => m_AlertID; set => m_AlertID = value; }
        public int AlertActionID { get => m_AlertActionID; set => m_AlertActionID = value; }

        /// <summary>
        /// The action type as a string.
        /// </summary>
        public string AlertActionType { get; set; }

        public int AlertConditionID { get => m_AlertConditionID; set => m_AlertConditionID = value; }
        public string SessionID { get => m_SessionID; set => m_SessionID = value; }
        public int HostID { get => m_HostID; set => m_HostID = value; }
        public DateTime Timestamp { get => m_Timestamp; set => m_Timestamp = value; }
        public ConditionTriggeredState ConditionState { get => m_ConditionState; set => m_ConditionState = value; }
        public string ActionDesc { get => m_ActionDesc; set => m_ActionDesc = value; }
    }
}
