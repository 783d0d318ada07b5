using System.Runtime.InteropServices;

namespace IcmpSockets
{
    /// <summary>
    /// The operating system the sockets are opened on.
    /// </summary>
    public static class Platform
    {
        public static bool IsWindows()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        public static bool IsMacOS()
        {
            return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        }

        /// <summary>
        /// macOS, Linux and the other Unix systems.
        /// </summary>
        public static bool IsUnix()
        {
            return !IsWindows();
        }
    }
}
