/*
 * Response with a success flag, an error message and a configuration URL; the empty public
 * constructor leaves all three at their defaults.
 */
using System.Reflection;

namespace MagHubShared.Messaging.Messages
{
    [Obfuscation(ApplyToMembers = true)]
    public class MagicAgentEnablementResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string SentinelConfigUrl { get; set; }

        public MagicAgentEnablementResponse()
        {
            
        }
    }
}
