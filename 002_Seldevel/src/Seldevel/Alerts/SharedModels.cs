/*
 * Plain data carriers for alerts: the details of an alert action that fired, and an alert-to-host
 * pairing in a session's alert configuration. Both are marked ConstructType.LocalObject for the
 * remoting layer.
 */
using Remoting;
using System.Reflection;
using Seldevel.Model;

namespace Seldevel.Alerts
{
    [Obfuscation(ApplyToMembers = true)]
    [ConstructClass(ConstructType.LocalObject)]
    public class ClientAlertActionFiredArgs : IClientAlertActionEventArgs
    {
        public int AlertID { get; set; }
        public string AlertName { get; set; }
        public int HostID { get; set; }
        public string SessionID { get; set; }
        public int AlertActionID { get; set; }
        public string AlertActionType { get; set; }
        public string SerializedAlertAction { get; set; }
        /// <summary>
        /// Two independent flags; nothing here ties one to the other.
        /// </summary>
        public bool ConditionStatePassed { get; set; }
        public bool ConditionStateChanged { get; set; }
        public ITraceEventArgs TraceEventArgs { get; set; }
        public string HistoryData { get; set; }
        public string AgentName { get; set; }
        public string ConditionConfig { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [ConstructClass(ConstructType.LocalObject)]
    public class SessionAlertConfig : ISessionAlertConfig
    {
        /// <summary>
        /// Carries no session ID; the session is the one passed to GetAllAlertConfigsForSession.
        /// </summary>
        public int AlertID { get; set; }
        public int HostID { get; set; }
    }
}
