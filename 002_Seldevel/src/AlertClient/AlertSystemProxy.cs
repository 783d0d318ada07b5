/*
 * Client-side IAlertSystem that forwards every member to a remote object through the Remotable
 * base, using the name and transport given to its constructor. Event add and remove are turned
 * into remote subscriptions keyed by the event's name. Property reads and method calls become
 * DoRemoteFunction calls named after the C# member, with the arguments passed in declaration
 * order.
 */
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

        /// <summary>
        /// Both the event accessors and the explicit Add/Remove methods below reach the same
        /// SubscribeEvent/UnsubscribeEvent call, so either route registers the same remote
        /// subscription.
        /// </summary>
        public event ClientAlertActionHandler2 ClientAlertActionFired { add => AddAlertActionFiredHandler(value); remove => RemoveAlertActionFiredHandler(value); }

        public event ClientAlertActionHandler ClientAlertActionTested { add => AddAlertConditionHandler(value); remove => RemoveAlertConditionHandler(value); }

        public void AddAlertActionFiredHandler(ClientAlertActionHandler2 handler)
        {
            SubscribeEvent(handler, nameof(ClientAlertActionFired));
        }

        public void RemoveAlertActionFiredHandler(ClientAlertActionHandler2 handler)
        {
            UnsubscribeEvent(handler, nameof(ClientAlertActionFired));
        }

        public void AddAlertConditionHandler(ClientAlertActionHandler handler)
        {
            SubscribeEvent(handler, nameof(ClientAlertActionTested));
        }

        public void RemoveAlertConditionHandler(ClientAlertActionHandler handler)
        {
            UnsubscribeEvent(handler, nameof(ClientAlertActionTested));
        }

        /// <summary>
        /// Properties are fetched by the getter name ("get_" plus the property name); each read
        /// calls DoRemoteFunction again and nothing is cached here.
        /// </summary>
        public EmailSettings EmailSettings => DoRemoteFunction<EmailSettings>("get_" + nameof(EmailSettings));

        public ConditionStateTrigger[] ConditionStateTriggers => DoRemoteFunction<ConditionStateTrigger[]>("get_" + nameof(ConditionStateTriggers));

        /// <summary>
        /// Remote method names come from GetMemberName applied to the local member name, so
        /// renaming a member here changes the name sent.
        /// </summary>
        public string GetAlertActionName(string type) => DoRemoteFunction<string>(GetMemberName(nameof(GetAlertActionName)), type);

        /// <summary>
        /// Parameterless calls pass an explicit empty argument array.
        /// </summary>
        public IEnumerable<AlertLogEntry> GetAlertLogEntries() => DoRemoteFunction<IEnumerable<AlertLogEntry>>(GetMemberName(nameof(GetAlertLogEntries)), Array.Empty<object>());

        public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID) => DoRemoteFunction<IEnumerable<ISessionAlertConfig>>(GetMemberName(nameof(GetAllAlertConfigsForSession)), sessionID);

        /// <summary>
        /// Returns nothing; any result of the remote call is discarded.
        /// </summary>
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

        /// <summary>
        /// Returns the task from DoRemoteFunctionAsync without awaiting it, so failures surface
        /// wherever the caller awaits.
        /// </summary>
        public Task RefreshRunningAlertsAsync(int[] ids)
        {
            return DoRemoteFunctionAsync(nameof(RefreshRunningAlerts), ids);
        }
    }
    #endregion
}
