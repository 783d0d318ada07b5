/*
 * IsPausedOrIdle returns true for exactly the Archived and Pause states, and false otherwise.
 */
using System.IO;
using Seldevel.Model;
using Seldevel.Persistence;
using Stream = System.IO.Stream;

namespace App.Metrics
{
    public static class SessionStateExtensions
    {
        public static bool IsPausedOrIdle(this SessionState state)
        {
            return state == SessionState.Archived || state == SessionState.Pause;
        }
    }
}
