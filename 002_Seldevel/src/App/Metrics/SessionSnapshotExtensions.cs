/*
 * Builds a status message for a session snapshot and reports whether its target resolved; the two
 * shorter methods each return one half of DescribeStatusDetail's result.
 */
using System.Diagnostics.CodeAnalysis;
using Seldevel.Persistence;

namespace App.Metrics
{
    public static class SessionSnapshotExtensions
    {
        public static bool HasResolvedTarget(this ISessionSnapshot snapshot)
        {
            DescribeStatusDetail(snapshot, out bool hasTarget);
            return hasTarget;
        }

        public static string DescribeStatus(this ISessionSnapshot snapshot)
        {
            return DescribeStatusDetail(snapshot, out _);
        }

        /// <summary>
        /// Only Pause and Archived snapshots check OriginalTarget through TargetResolver.A and b. A
        /// non-empty result sets hasTarget and selects one message, an empty one a second message,
        /// and every other state gets a third with hasTarget false.
        /// </summary>
        public static string DescribeStatusDetail(this ISessionSnapshot snapshot, out bool hasTarget)
        {
            if (snapshot.State == SessionState.Pause || snapshot.State == SessionState.Archived)
            {
                bool resolved = !string.IsNullOrEmpty(Caching.TargetResolver.A(snapshot.OriginalTarget, false).b());
                if (resolved)
                {
                    hasTarget = true;

                    return aka.Messages2.cg();
                }

                hasTarget = false;
                return aka.Messages2.cH();
            }

            hasTarget = false;
            return aka.Messages2.ch();
        }
    }
}
