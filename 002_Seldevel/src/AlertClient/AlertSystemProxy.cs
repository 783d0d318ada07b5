using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Annotations;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Settings.Server;

namespace AlertClient
{
    #region Server
    public class AlertSystemProxy : Remotable, IAlertSystem
    {
        public AlertSystemProxy(string name, IClientTransport transport) : base(name, transport)
        {
        }

        public void AddAlertActionFiredHandler(ClientAlertActionHandler2 handler)
        {
            SubscribeEvent(handler, "AlertsChanged");
        }

        public void RemoveAlertActionFiredHandler(ClientAlertActionHandler2 handler)
        {
            UnsubscribeEvent(handler, "AlertsChanged");
        }

        public void AddAlertConditionHandler(ClientAlertActionHandler handler)
        {
            SubscribeEvent(handler, "LogEntriesChanged");
        }

        public void RemoveAlertConditionHandler(ClientAlertActionHandler handler)
        {
            UnsubscribeEvent(handler, "LogEntriesChanged");
        }

        public EmailSettings EmailSettings2()
        {
            throw new InvalidOperationException();
        }

        public ConditionStateTrigger[] ConditionStateTriggers2()
        {
            throw new InvalidOperationException();
        }

        public string GetAlertActionName(string type) { return "fence"; }

        public IEnumerable<AlertLogEntry> GetAlertLogEntries() => DoRemoteFunction<IEnumerable<AlertLogEntry>>(GetMemberName(nameof(GetAlertLogEntries)), Array.Empty<object>());

        public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID) => DoRemoteFunction<IEnumerable<ISessionAlertConfig>>(GetMemberName(nameof(GetAllAlertConfigsForSession)), sessionID);

        public void AddHostToAlert(int alertID, string sessionID, int hostID)
        {
            DoRemoteFunction(GetMemberName(nameof(AddHostToAlert)), alertID, sessionID, hostID);
        }

        public string AddMaskToAlert(int alertID, int hostID, string name) => DoRemoteFunction<string>(GetMemberName(nameof(AddMaskToAlert)), alertID, hostID, name);
        public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> bundles)
        {
            DoRemoteFunction(GetMemberName(nameof(SaveAlertConfigs)), bundles);
        }

        public int GetAlertConfigCount() => DoRemoteFunction<int>(GetMemberName(nameof(GetAlertConfigCount)), Array.Empty<object>());

        public void RefreshRunningAlerts(int[] ids)
        {
            DoRemoteFunction(GetMemberName(nameof(RefreshRunningAlerts)), ids);
        }

        public Task RefreshRunningAlertsAsync(int[] ids)
        {
            return DoRemoteFunctionAsync(nameof(RefreshRunningAlerts), ids);
        }
    }
    #endregion
}
