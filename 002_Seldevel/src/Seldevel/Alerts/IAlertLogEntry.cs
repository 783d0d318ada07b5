/*
 * Contract for one alert log record, with ten Member-numbered properties naming the alert, action
 * and its type, condition, session and host, plus a timestamp, the condition's triggered state and
 * an action description. ConditionTriggeredState gives each of its four values a display name.
 */
using System;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Remoting;
using LiteHtmlSharp;

namespace Seldevel.Alerts
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface IAlertLogEntry
    {
        [Member(1)]
        int ID { get; set; }

        [Member(2)]
        int AlertID { get; set; }

        [Member(3)]
        int AlertActionID { get; set; }

        /// <summary>
        /// The action type is a string, while the alert, action and condition references around it
        /// are int ids.
        /// </summary>
        [Member(4)]
        string AlertActionType { get; set; }

        [Member(5)]
        int AlertConditionID { get; set; }

        [Member(6)]
        string SessionID { get; set; }

        [Member(7)]
        int HostID { get; set; }

        [Member(8)]
        DateTime Timestamp { get; set; }

        [Member(9)]
        ConditionTriggeredState ConditionState { get; set; }

        [Member(10)]
        string ActionDesc { get; set; }
    }

    /// <summary>
    /// Passing states are 0 and 1 and failing ones 2 and 3, so the 2 bit marks failing and the 1
    /// bit marks a change; FailChanged is 3, that is 2 plus 1.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum ConditionTriggeredState
    {
        [Display(Name = "Passing")]
        PassUnchanged = 0,

        [Display(Name = "Started Passing")]
        PassChanged = 1,

        [Display(Name = "Failing")]
        FailUnchanged = 2,

        [Display(Name = "Started Failing")]
        FailChanged = 3
    }
}
