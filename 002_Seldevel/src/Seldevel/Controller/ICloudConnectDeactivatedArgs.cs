using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface ICloudConnectDeactivatedArgs
    {
        [Member(1)]
        bool ShouldUninstall { get; set; }
    }
}
