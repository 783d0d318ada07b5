using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Seldevel.Alerts
{
    /// <summary>
    /// When an alert's action is performed, from the state of the alert's condition on each trace.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum ConditionStateTrigger
    {
        [Display(Name = "When the condition starts failing")]
        NotifyOnFail = 0,

        [Display(Name = "When the condition starts failing, and again when it passes")]
        NotifyOnFailAndPass = 1,

        [Display(Name = "Every time the condition fails")]
        NotifyOnEveryFail = 2,

        [Display(Name = "Every time the condition is checked")]
        AlwaysNotifyAction = 3
    }
}
