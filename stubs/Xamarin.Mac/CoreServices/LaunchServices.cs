// Stand-in for the macOS CoreServices framework: Launch Services, with handlers kept in memory.
using System;
using System.Collections.Generic;

namespace CoreServices
{
    public static class LaunchServices
    {
        static readonly Dictionary<string, string> handlers = new Dictionary<string, string>();

        public static string GetDefaultRoleHandlerForContentType(string contentType, LSRoles roles)
        {
            lock (handlers)
                return handlers.TryGetValue(contentType, out var bundleId) ? bundleId : null;
        }

        public static int SetDefaultRoleHandlerForContentType(string contentType, string bundleId, LSRoles roles)
        {
            lock (handlers)
                handlers[contentType] = bundleId;
            return 0;
        }
    }

    [Flags]
    public enum LSRoles : uint
    {
        None = 1,
        Viewer = 2,
        Editor = 4,
        Shell = 8,
        All = 0xffffffff
    }
}
