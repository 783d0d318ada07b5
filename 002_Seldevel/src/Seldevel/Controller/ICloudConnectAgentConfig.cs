/*
 * Three string Members naming an agent's machine id, agent name and config link id.
 */
using System.Reflection;
using Remoting;
using LiteHtmlSharp;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface ICloudConnectAgentConfig
    {
        [Member(1)]
        string MachineID { get; set; }

        [Member(2)]
        string AgentName { get; set; }

        [Member(3)]
        string ConfigLinkID { get; set; }
    }
}
