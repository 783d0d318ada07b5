/*
 * Contract for the arguments of a client alert action: thirteen Member-numbered properties name
 * the alert, host, session, action and agent, carry the serialized action, condition config and
 * history data as strings, and hold two condition flags and the trace event args.
 */
using Seldevel.Model;
using Newtonsoft.Json;
using Events;
using IcmpSockets;
using Remoting;
using System.Reflection;

namespace Seldevel.Alerts
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public interface IClientAlertActionEventArgs
    {
        [Member(1)]
        int AlertID { get; set; }

        [Member(2)]
        string AlertName { get; set; }

        [Member(3)]
        int HostID { get; set; }

        [Member(4)]
        string SessionID { get; set; }

        [Member(5)]
        int AlertActionID { get; set; }

        [Member(6)]
        string AlertActionType { get; set; }

        [Member(7)]
        string SerializedAlertAction { get; set; }

        /// <summary>
        /// Condition state arrives as two bools, passed and changed, rather than as the four-valued
        /// ConditionTriggeredState.
        /// </summary>
        [Member(8)]
        bool ConditionStatePassed { get; set; }

        [Member(9)]
        bool ConditionStateChanged { get; set; }

        /// <summary>
        /// The property's type is an interface, which Newtonsoft.Json can't create by itself when
        /// reading JSON, so the attribute names a converter typed on TraceEventData.
        /// </summary>
        [JsonConverter(typeof(TypedJsonConverter<TraceEventData>))]
        [Member(10)]
        ITraceEventArgs TraceEventArgs { get; set; }

        [Member(11)]
        string HistoryData { get; set; }

        [Member(12)]
        string AgentName { get; set; }

        [Member(13)]
        string ConditionConfig { get; set; }
    }
}
