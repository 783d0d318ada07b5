using System.Collections.Generic;
using System.Reflection;

namespace Seldevel.Alerts
{
    /// <summary>
    /// This is a data-only object class that represents an AlertConfig row that is used to reference
    /// a logical Alert and reference its composite information for use by in-memory objects.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AlertConfig
    {
        private int m_ID;
        private string m_Name = string.Empty;
        /// <summary>
        /// Refers to an AlertConditionConfig by ID; nothing here checks that the referenced
        /// condition exists.
        /// </summary>
        private int m_ConditionID;
        /// <summary>
        /// Starts empty rather than null; an alert may list no actions, and duplicate IDs are not
        /// rejected.
        /// </summary>
        private List<int> m_ActionIDs = new List<int>();

        public int ID { get => m_ID; set => m_ID = value; }
        public string Name { get => m_Name; set => m_Name = value; }

        /// <summary>
        /// This is the Condition ID for the condition that is being used to evaluate this alert.
        /// </summary>
        public int ConditionID { get => m_ConditionID; set => m_ConditionID = value; }

        /// <summary>
        /// These are the Action IDs for all the various actions that are configured to occur after
        /// the condition is met.
        /// </summary>
        public List<int> ActionIDs { get => m_ActionIDs; set => m_ActionIDs = value; }
    }
}
