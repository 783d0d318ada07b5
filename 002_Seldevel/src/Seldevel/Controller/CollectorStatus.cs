/*
 * Five collector states with explicit values 0 to 4; Uninitialized at 0 is what an unset field
 * holds.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [Contract(1)]
    [Obfuscation(ApplyToMembers = true)]
    public enum CollectorStatus
    {
        Uninitialized = 0,
        Closed = 1,
        Running = 2,
        Paused = 3,
        AdminPaused = 4
    }
}
