using System.Reflection;
using Newtonsoft.Json.Linq;

namespace Seldevel.Alerts
{    
    /// <summary>
    /// This is a data-only object class that represents an AlertConditionConfig row that is used to reference
    /// the condition component of a logical Alert.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)] 
    public class AlertConditionConfig
    {
        private int m_ID;
        private string m_Name = string.Empty;
        /// <summary>
        /// EmailAlertTemplateDataSource indexes this directly for its history window and last
        /// route, so it must be non-null when passed there.
        /// </summary>
        private JObject m_ConfigData;
        private string m_ConditionType;

        public int ID { get => m_ID; set => m_ID = value; }
        public string Name { get => m_Name; set => m_Name = value; }
        public JObject ConfigData { get => m_ConfigData; set => m_ConfigData = value; }
        public string ConditionType { get => m_ConditionType; set => m_ConditionType = value; }
    }
}
