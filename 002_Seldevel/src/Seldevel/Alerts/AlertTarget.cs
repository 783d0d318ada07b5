/*
 * Pairs a session ID with a host ID to identify one alert target; both are plain settable
 * properties with no validation.
 */
using System.Reflection;
using Seldevel.Model;

namespace Seldevel.Alerts
{
    [Obfuscation(ApplyToMembers = true)]
    public class AlertTarget
    {
        private string m_SessionID;
        private int m_HostID;

        public string SessionID { get => m_SessionID; set => m_SessionID = value; }
        public int HostID { get => m_HostID; set => m_HostID = value; }
    }
}
