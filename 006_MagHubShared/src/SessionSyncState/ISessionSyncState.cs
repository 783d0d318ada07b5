namespace MagHubShared.SessionSyncState
{
    /// <summary>
    /// The last object id of each kind of session data that one side holds.
    /// </summary>
    public interface ISessionSyncState
    {
        long LastHostUpdateID { get; set; }
        long LastRouteID { get; set; }
        long LastSampleSetID { get; set; }
        long LastCommentUpdateID { get; set; }
        long LastExceptionBundleID { get; set; }
    }

    public enum SessionDataType : byte
    {
        Host,
        Route,
        SampleSet,
        CommentUpdate,
        ExceptionBundle
    }

    public enum TraceStatusEnum
    {
        Unknown,
        Running,
        Stopped
    }
}
