using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts
{    
    /// <summary>
    /// This is a data-only object class that represents an AlertActionConfig row that is used to reference
    /// the action component of a logical Alert.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)] 
    public class AlertActionConfig
    {
        private int m_ID;
        /// <summary>
        /// Name starts as an empty string, while ConfigData, ActionType and StateTrigger stay null
        /// until assigned, so readers must allow for null.
        /// </summary>
        private string m_Name = string.Empty;
        private JObject m_ConfigData;
        private string m_ActionType;
        private ConditionStateTrigger m_StateTrigger;

        /// <summary>
        /// ID is the key this action is stored under in AlertConfigCollections.ActionsConfigs.
        /// </summary>
        public int ID { get => m_ID; set => m_ID = value; }
        public string Name { get => m_Name; set => m_Name = value; }
        public JObject ConfigData { get => m_ConfigData; set => m_ConfigData = value; }
        public string ActionType { get => m_ActionType; set => m_ActionType = value; }
        public ConditionStateTrigger StateTrigger { get => m_StateTrigger; set => m_StateTrigger = value; }
    }
}
