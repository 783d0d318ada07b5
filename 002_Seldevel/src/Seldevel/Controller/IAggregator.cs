/*
 * Two enums with explicit values: CollectorAction runs 0 to 3 and CollectorMode 0 to 2.
 */
using Seldevel.Model;
using Seldevel.Persistence;
using System.Reflection;
using Seldevel.Alerts;
using Remoting;
using LiteHtmlSharp;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public enum CollectorAction
    {
        Initialized = 0,
        Started = 1,
        Paused = 2,
        Closed = 3
    }

    /// <summary>
    /// Backed by byte rather than int, so its values must stay within 0 to 255; Local at 0 is the
    /// unset default.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public enum CollectorMode : byte
    {
        Local = 0,
        Magneto = 1,
        Sentinel = 2
    }
}
