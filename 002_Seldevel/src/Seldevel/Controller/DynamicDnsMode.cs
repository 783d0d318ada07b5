using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    /// <summary>
    /// Specifies the dynamic DNS behavior for a collector session
    /// </summary>
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public enum DynamicDnsMode
    {
        /// <summary>
        /// Off is 0, the value of a default-initialised DynamicDnsMode.
        /// </summary>
        Off = 0,
        Auto = 1
    }
}
