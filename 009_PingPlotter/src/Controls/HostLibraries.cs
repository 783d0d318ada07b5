using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Controls
{
    /// <summary>
    /// On a host other than macOS, the Apple frameworks whose C functions the system report imports by path (IOKit,
    /// SystemConfiguration, Foundation, libSystem) are the Xamarin.Mac stand-in's libMacSystem.so beside the program; the
    /// C library (AppRelauncher's exit) is the host's own.
    /// </summary>
    internal static class HostLibraries
    {
        private static readonly string[] Frameworks =
        {
            "/System/Library/Frameworks/IOKit.framework/IOKit",
            "/System/Library/Frameworks/SystemConfiguration.framework/SystemConfiguration",
            "/System/Library/Frameworks/Foundation.framework/Foundation",
            "/usr/lib/libSystem.dylib"
        };

        [ModuleInitializer]
        internal static void Register()
        {
            if (OperatingSystem.IsMacOS())
                return;
            NativeLibrary.SetDllImportResolver(typeof(HostLibraries).Assembly, (name, assembly, searchPath) =>
                name == "/usr/lib/libc.dylib" ? NativeLibrary.Load("libc.so.6") :
                Array.IndexOf(Frameworks, name) >= 0 && NativeLibrary.TryLoad(Path.Combine(AppContext.BaseDirectory, "libMacSystem.so"), out IntPtr handle)
                    ? handle : IntPtr.Zero);
        }
    }
}
