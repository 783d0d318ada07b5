using System;
using System.Linq;

namespace FensaNiaShared
{
    /// <summary>
    /// The special target names the sidekick resolves itself (its two DNS servers and the nearest host).
    /// </summary>
    public static class SidekickSpecialNameLookupOptions
    {
        public static bool IsSidekickTarget(string targetName)
        {
            return new[] { aka.Messages2.Cg(), aka.Messages2.CH(), aka.Messages2.Ch() }.Contains(targetName, StringComparer.OrdinalIgnoreCase);
        }
    }
}
