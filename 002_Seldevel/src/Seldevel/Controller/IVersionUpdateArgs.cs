using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface IVersionUpdateArgs
    {
        [Member(1)]
        string Version { get; set; }

        [Member(2)]
        byte[] FileBytes { get; set; }
    }
}
