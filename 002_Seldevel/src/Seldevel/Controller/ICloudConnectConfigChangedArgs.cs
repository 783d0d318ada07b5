/*
 * Carries two bools, MagnetoEnabled and SentinelEnabled, so one change can report both settings
 * together.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface ICloudConnectConfigChangedArgs
    {
        [Member(1)]
        bool MagnetoEnabled { get; set; }

        [Member(2)]
        bool SentinelEnabled { get; set; }
    }
}
