/*
 * Carries one bool, Enabled, as Member 1 of an agent enablement change.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface IAgentEnablementChangedArgs
    {
        [Member(1)]
        bool Enabled { get; set; }
    }
}
