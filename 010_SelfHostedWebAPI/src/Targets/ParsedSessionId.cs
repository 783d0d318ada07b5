using System.Reflection;

namespace Targets
{
    /// <summary>
    /// A target's session id in the web interface, with the host (hop) it is about when there is one.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class ParsedSessionId
    {
        private readonly string _sessionId;
        private readonly int? _hostId;

        public ParsedSessionId(string sessionId, int? hostId)
        {
            _sessionId = sessionId;
            _hostId = hostId;
        }

        public string GetId()
        {
            return _sessionId;
        }
    }
}
