/*
 * Contract of five string properties describing a host, numbered 1 to 5 by Member attributes:
 * hostname, display name, address, description and notes.
 */
using Remoting;

namespace Archive
{
    [Contract(1)]
    public interface IHostRecord
    {
        [Member(1)]
        string Hostname { get; set; }

        [Member(2)]
        string DisplayName { get; set; }

        [Member(3)]
        string Address { get; set; }

        [Member(4)]
        string Description { get; set; }

        [Member(5)]
        string Notes { get; set; }
    }
}
