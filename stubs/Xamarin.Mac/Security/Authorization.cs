// Stand-in for the macOS Security framework: authorization and trust. No privileges can be had here: a privileged run writes
// what it would run to the standard error and reports the user cancelled.
using System;
using System.Linq;

namespace Security
{
    public class Authorization : IDisposable
    {
        public static Authorization Create(AuthorizationFlags flags) => new Authorization();

        public int ExecuteWithPrivileges(string pathToTool, AuthorizationFlags flags, string[] args)
        {
            Console.Error.WriteLine("Would run as administrator: " + string.Join(" ", new[] { pathToTool }.Concat(args ?? new string[0])));
            return (int)AuthorizationStatus.Canceled;
        }

        public void Dispose()
        {
        }
    }

    public class SecTrust
    {
        public SecTrustResult Evaluate() => SecTrustResult.Unspecified;
    }

    [Flags]
    public enum AuthorizationFlags
    {
        Defaults = 0,
        InteractionAllowed = 1,
        ExtendRights = 2,
        PreAuthorize = 16
    }

    public enum AuthorizationStatus
    {
        Success = 0,
        Canceled = -60006
    }

    public enum SecTrustResult
    {
        Invalid = 0,
        Proceed = 1,
        Deny = 3,
        Unspecified = 4
    }
}
