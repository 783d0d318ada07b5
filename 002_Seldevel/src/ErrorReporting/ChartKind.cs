/*
 * Seven states numbered 0 to 6; Unknown, at 0, is what an unset field of this type holds.
 */
namespace ErrorReporting
{
    public enum ChartKind
    {
        Unknown = 0,
        Idle = 1,
        Pending = 2,
        Running = 3,
        Paused = 4,
        Stopped = 5,
        Failed = 6
    }
}
