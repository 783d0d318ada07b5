using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface ICloudConnectAccountUpdatedDelegateArgs
    {
    }
}
