/*
 * Contract for alert configuration storage: bundles, host-mask and session-host bindings, alerts,
 * conditions and actions are added or removed one at a time, whole collections are loaded or
 * written to a path, and alert log entries are appended and read back.
 */
using System.Collections.Generic;
using Seldevel.Alerts;

namespace App.Metrics
{
    public interface IAlertConfigManager
    {
        /// <summary>
        /// Unlike the Add methods, saving a bundle hands a bundle back to the caller.
        /// </summary>
        AlertComponentConfigBundle SaveConfigBundle(AlertComponentConfigBundle bundle);

        void AddHostMaskBinding(HostMaskAlertBinding binding);

        void AddSessionHostBinding(SessionHostAlertBinding binding);

        void AddAlertConfig(AlertConfig config);

        void AddConditionConfig(AlertConditionConfig config);

        void AddActionConfig(AlertActionConfig config);

        void RemoveAlert(string id);

        void RemoveCondition(string id);

        void RemoveAction(string id);

        void RemoveHostBinding(string id);

        void RemoveMask(string id);

        AlertConfigCollections LoadConfigCollections();

        /// <summary>
        /// The limit travels with each entry rather than being set once on the manager.
        /// </summary>
        void LogAlertEntry(AlertLogEntry entry, int limit);

        IEnumerable<AlertLogEntry> GetAlertLog();

        void SaveConfigCollections(AlertConfigCollections collections, string path);

        /// <summary>
        /// Takes int ids, whereas every Remove method here identifies its item by string.
        /// </summary>
        void ApplyConfigIds(AlertConfigCollections collections, IEnumerable<int> ids);
    }
}
