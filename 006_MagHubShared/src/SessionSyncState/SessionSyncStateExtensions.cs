/*
 * Lets callers treat the five Last…ID properties of any ISessionSyncState as slots indexed by
 * SessionDataType, and compares two states slot by slot. GetProp and SetProp list the same five
 * cases as SessionDataTypeMapping, and each throws ArgumentException for any other value.
 * IsSyncedWith requires all five slots to be equal, IsTraceDataSyncedWith requires only route,
 * sample set and host, and IsBehind is true if any single slot is lower.
 */
using MagHubShared.SessionSyncState;
using System;

namespace MagHubShared.SessionSyncState
{
    public static class SessionSyncStateExtensions
    {
        /// <summary>
        /// For example, GetProp(SessionDataType.SampleSet) returns LastSampleSetID, so generic code
        /// can loop over data types without naming each property.
        /// </summary>
        public static long GetProp(this ISessionSyncState syncState, SessionDataType dataType)
        {
            switch (dataType)
            {
                case SessionDataType.Host:
                    return syncState.LastHostUpdateID;
                case SessionDataType.Route:
                    return syncState.LastRouteID;
                case SessionDataType.SampleSet:
                    return syncState.LastSampleSetID;
                case SessionDataType.ExceptionBundle:
                    return syncState.LastExceptionBundleID;
                case SessionDataType.CommentUpdate:
                    return syncState.LastCommentUpdateID;
            }

            throw new ArgumentException($"{nameof(SessionDataType)} {dataType} is not associated with a magneto sync state property");
        }

        /// <summary>
        /// Writes through the interface, so it changes the object the caller passed in; call Clone
        /// first to leave the original unchanged.
        /// </summary>
        public static void SetProp(this ISessionSyncState syncState, SessionDataType dataType, long value)
        {
            switch (dataType)
            {
                case SessionDataType.Host:
                    syncState.LastHostUpdateID = value;
                    return;
                case SessionDataType.Route:
                    syncState.LastRouteID = value;
                    return;
                case SessionDataType.SampleSet:
                    syncState.LastSampleSetID = value;
                    return;
                case SessionDataType.ExceptionBundle:
                    syncState.LastExceptionBundleID = value;
                    return;
                case SessionDataType.CommentUpdate:
                    syncState.LastCommentUpdateID = value;
                    return;
            }

            throw new ArgumentException($"{nameof(SessionDataType)} {dataType} is not associated with a magneto sync state property");
        }

        /// <summary>
        /// Checks equality only, with no ordering, so a state ahead of the other is reported as not
        /// synced, just as one behind it is.
        /// </summary>
        public static bool IsSyncedWith(this ISessionSyncState syncState, ISessionSyncState otherSyncState)
        {
            return syncState.LastRouteID == otherSyncState.LastRouteID
                   && syncState.LastSampleSetID == otherSyncState.LastSampleSetID
                   && syncState.LastHostUpdateID == otherSyncState.LastHostUpdateID
                   && syncState.LastCommentUpdateID == otherSyncState.LastCommentUpdateID
                   && syncState.LastExceptionBundleID == otherSyncState.LastExceptionBundleID;
        }

        /// <summary>
        /// Ignores the comment and exception bundle IDs, so states that differ only there count as
        /// synced here but not in IsSyncedWith.
        /// </summary>
        public static bool IsTraceDataSyncedWith(this ISessionSyncState syncState, ISessionSyncState otherSyncState)
        {
            return syncState.LastRouteID == otherSyncState.LastRouteID
                   && syncState.LastSampleSetID == otherSyncState.LastSampleSetID
                   && syncState.LastHostUpdateID == otherSyncState.LastHostUpdateID;
        }

        /// <summary>
        /// Example: Route 5 and SampleSet 9 compared with Route 6 and SampleSet 3 is behind because
        /// 5 &lt; 6, even though 9 &gt; 3; so IsBehind(a, b) and IsBehind(b, a) can both be true.
        /// </summary>
        public static bool IsBehind(this ISessionSyncState syncState, ISessionSyncState targetSessionSyncState)
        {
            return syncState.LastRouteID < targetSessionSyncState.LastRouteID
                || syncState.LastSampleSetID < targetSessionSyncState.LastSampleSetID
                || syncState.LastHostUpdateID < targetSessionSyncState.LastHostUpdateID
                || syncState.LastCommentUpdateID < targetSessionSyncState.LastCommentUpdateID
                || syncState.LastExceptionBundleID < targetSessionSyncState.LastExceptionBundleID;
        }
    }
}
