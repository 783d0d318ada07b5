/*
 * Contract for the alert system: it declares events for fired and tested client alert actions,
 * exposes email settings and condition state triggers, returns log entries and per-session alert
 * configs, saves config bundles, attaches hosts and masks to alerts and refreshes running alerts
 * by id. ISessionAlertConfig pairs an alert id with a host id.
 */
using Seldevel.Settings.Server;
using Annotations;
using Remoting;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Seldevel.Alerts
{
    [Obfuscation(ApplyToMembers = true)]
    public interface IAlertSystem
    {
        /// <summary>
        /// The two events use different delegate types, ClientAlertActionHandler2 and
        /// ClientAlertActionHandler, so one handler method fits both only if its signature matches
        /// each.
        /// </summary>
        event ClientAlertActionHandler2 ClientAlertActionFired;
        event ClientAlertActionHandler ClientAlertActionTested;

        EmailSettings EmailSettings { get; }
        string GetAlertActionName(string alertActionTypeID);
        IEnumerable<AlertLogEntry> GetAlertLogEntries();
        IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID);
        void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles);
        void AddHostToAlert(int alertID, string sessionID, int hostID);
        /// <summary>
        /// Unlike AddHostToAlert, which returns nothing, this returns a string.
        /// </summary>
        string AddMaskToAlert(int alertID, int maskID, string mask);
        ConditionStateTrigger[] ConditionStateTriggers { get; }
        int GetAlertConfigCount();
        void RefreshRunningAlerts(int[] alertIds);
    }

    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface ISessionAlertConfig
    {
        [Member(1)]
        int AlertID { get; set; }

        [Member(2)]
        int HostID { get; set; }
    }
}
