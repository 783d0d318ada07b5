/*
 * Contract holding an agent's string key and its certificate as raw bytes, each numbered by a
 * Member attribute.
 */
using Remoting;

namespace Archive
{
    [Contract(1)]
    public interface IAgentIdentity
    {
        [Member(1)]
        string AgentKey { get; set; }

        [Member(2)]
        byte[] AgentCertificate { get; set; }
    }
}
