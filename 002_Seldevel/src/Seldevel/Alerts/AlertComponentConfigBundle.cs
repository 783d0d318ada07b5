using System.Collections.Generic;
using System.Reflection;

namespace Seldevel.Alerts
{
    /// <summary>
    /// This is an everything bundle of alert config data for transmitting updates.  Its
    /// purpose is just to make it possible to bundle an alert, condition, and multiple action configs into
    /// one atomic transaction for updates.
    /// </summary>
    [Obfuscation (ApplyToMembers = true)] 
    public class AlertComponentConfigBundle
    {
        /// <summary>
        /// AlertConfig and ConditionConfig must be non-null before upserting, because their IDs are
        /// read unconditionally.
        /// </summary>
        private AlertConfig m_AlertConfig;
        private AlertConditionConfig m_ConditionConfig;
        /// <summary>
        /// Starts as an empty list, so a bundle with no actions upserts no actions; a null list
        /// makes the upsert throw.
        /// </summary>
        private List<AlertActionConfig> m_ActionConfigs = new List<AlertActionConfig>();

        public AlertConfig AlertConfig { get => m_AlertConfig; set => m_AlertConfig = value; }
        public AlertConditionConfig ConditionConfig { get => m_ConditionConfig; set => m_ConditionConfig = value; }
        public List<AlertActionConfig> ActionConfigs { get => m_ActionConfigs; set => m_ActionConfigs = value; }
    }
}
