/*
 * Contract carrying one read-write bool, IsEnabled, as Member 1.
 */
using Remoting;

namespace Archive
{
    [Contract(1)]
    public interface IRemotingFlag
    {
        [Member(1)]
        bool IsEnabled { get; set; }
    }
}
