using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Reflection;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Objects that encapsulate the alert configuration.  While not a model owner or controller, this remains
    /// a kind of data-only object that provides access to temporary in-memory alert configuration data for use by other
    /// objects.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class AlertConfigCollections
    {
        /// <summary>
        /// Starts empty rather than null. The setter swaps in a whole new list, so a reader holding
        /// the previous list keeps a consistent snapshot.
        /// </summary>
        private ImmutableList<HostMaskAlertBinding> m_HostMaskAlertBindings = ImmutableList<HostMaskAlertBinding>.Empty;
        /// <summary>
        /// Each value is an immutable list, so changes to a key's bindings replace the list instead
        /// of mutating it.
        /// </summary>
        private ConcurrentDictionary<string, ImmutableList<SessionHostAlertBinding>> m_SessionHostAlertBindings = new ConcurrentDictionary<string, ImmutableList<SessionHostAlertBinding>>();
        private ConcurrentDictionary<int, AlertConfig> m_AlertConfigs = new ConcurrentDictionary<int, AlertConfig>();
        private ConcurrentDictionary<int, AlertConditionConfig> m_ConditionConfigs = new ConcurrentDictionary<int, AlertConditionConfig>();
        private ConcurrentDictionary<int, AlertActionConfig> m_ActionsConfigs = new ConcurrentDictionary<int, AlertActionConfig>();

        public ImmutableList<HostMaskAlertBinding> HostMaskAlertBindings { get => m_HostMaskAlertBindings; set => m_HostMaskAlertBindings = value; }
        public ConcurrentDictionary<string, ImmutableList<SessionHostAlertBinding>> SessionHostAlertBindings { get => m_SessionHostAlertBindings; private set => m_SessionHostAlertBindings = value; }
        public ConcurrentDictionary<int, AlertConfig> AlertConfigs { get => m_AlertConfigs; private set => m_AlertConfigs = value; }
        public ConcurrentDictionary<int, AlertConditionConfig> ConditionConfigs { get => m_ConditionConfigs; private set => m_ConditionConfigs = value; }
        public ConcurrentDictionary<int, AlertActionConfig> ActionsConfigs { get => m_ActionsConfigs; private set => m_ActionsConfigs = value; }

        /// <summary>
        /// Inserts or replaces the alert, condition and action configs of the bundle.
        /// </summary>
        public void UpsertComponentConfigBundle (AlertComponentConfigBundle configBundle)
        {
            // Entries are keyed by their own IDs, and an existing entry with the same ID is
            // replaced outright. Actions that are absent from the bundle stay in ActionsConfigs. A
            // null AlertConfig or ConditionConfig throws here.
            AlertConfigs.AddOrUpdate(configBundle.AlertConfig.ID, configBundle.AlertConfig, (id, origAlert) => configBundle.AlertConfig);
            ConditionConfigs.AddOrUpdate(configBundle.ConditionConfig.ID, configBundle.ConditionConfig, (id, origCondition) => configBundle.ConditionConfig);                       
            foreach (AlertActionConfig action in configBundle.ActionConfigs)
            {
                ActionsConfigs.AddOrUpdate(action.ID, action, (id, origAction) => action);
            }
        }
    }
}
