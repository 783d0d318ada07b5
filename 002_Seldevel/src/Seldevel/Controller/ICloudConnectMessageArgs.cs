/*
 * A message string, its RunState type from the Caching namespace and an array of string arguments,
 * as Members 1 to 3.
 */
using Caching;
using Remoting;
using System.Reflection;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface ICloudConnectMessageArgs
    {
        [Member(1)]
        string Message { get; set; }

        [Member(2)]
        RunState Type { get; set; }

        [Member(3)]
        string[] Args { get; set; }
    }
}
