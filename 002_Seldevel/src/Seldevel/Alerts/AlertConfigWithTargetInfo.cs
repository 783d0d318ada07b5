using System.Collections.Generic;
using System.Reflection;

namespace Seldevel.Alerts
{
    /// <summary>
    /// This class is used to encapsulate enough data to properly display all alert data
    /// for a given alert, together with its target count and host masks.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)] 
    public class AlertConfigWithTargetInfo
    {
        /// <summary>
        /// Readonly and created empty, so Masks is never null; callers add masks to this list
        /// rather than replacing it.
        /// </summary>
        private readonly IList<HostMaskAlertBinding> m_Masks = new List<HostMaskAlertBinding>();
        private AlertConfig m_Config;
        private int m_Targets;

        public AlertConfig Config { get => m_Config; set => m_Config = value; }
        public int Targets { get => m_Targets; set => m_Targets = value; }
        public IList<HostMaskAlertBinding> Masks => m_Masks;
    }
}
