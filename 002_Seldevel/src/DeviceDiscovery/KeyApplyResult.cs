using System.Reflection;

namespace DeviceDiscovery
{
    /// <summary>
    /// What checking a licence key before applying it found out about the key.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class KeyApplyResult
    {
        /// <summary>The key is only good once the licence server has confirmed it.</summary>
        public bool RequiresServerCheck { get; set; }
    }
}
