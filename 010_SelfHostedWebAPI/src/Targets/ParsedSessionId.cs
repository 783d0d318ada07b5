using System;

namespace Targets
{
    /// <summary>
    /// A target's id in the web interface: its session's id, and the host of the session's route when it names one
    /// ("session_h_host").
    /// </summary>
    public class ParsedSessionId
    {
        private readonly string id;
        private readonly int? hostId;

        public ParsedSessionId(string id, int? hostId)
        {
            this.id = id;
            this.hostId = hostId;
        }

        public static ParsedSessionId Parse(string webId)
        {
            string[] parts = webId.Split(new[] { IDUtils.RowIdSeperator }, StringSplitOptions.None);
            return new ParsedSessionId(parts[0], parts.Length > 1 && int.TryParse(parts[1], out int host) ? host : (int?)null);
        }

        /// <summary>
        /// The session's id.
        /// </summary>
        public string GetId()
        {
            return id;
        }

        /// <summary>
        /// The host's id, when the id names one.
        /// </summary>
        public int? GetConfigId()
        {
            return hostId;
        }

        public string Serialize()
        {
            return hostId == null ? id : id + IDUtils.RowIdSeperator + hostId;
        }
    }
}
