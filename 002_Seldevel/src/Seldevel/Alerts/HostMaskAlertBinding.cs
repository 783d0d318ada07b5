using System.Reflection;

namespace Seldevel.Alerts
{    
    /// <summary>
    /// This is a data-only object class that represents an HostMaskAlertBindings entry, which links host IP
    /// ranges to alert IDs.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)] 
    public class HostMaskAlertBinding
    {
        /// <summary>
        /// ID identifies this binding itself, while AlertID is the alert it points to.
        /// </summary>
        private int m_ID;
        private int m_AlertID;
        private FileWatch.IPAddressMask m_IPMask;

        public int ID { get => m_ID; set => m_ID = value; }
        public int AlertID { get => m_AlertID; set => m_AlertID = value; }
        public FileWatch.IPAddressMask IPMask { get => m_IPMask; set => m_IPMask = value; }
    }
}
