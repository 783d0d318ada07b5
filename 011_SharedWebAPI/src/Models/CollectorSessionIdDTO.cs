using Newtonsoft.Json;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// The session id of an imported .pp2 file, as the web interface reads it.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class CollectorSessionIdDTO
    {
        public CollectorSessionIdDTO(string sessionId)
        {
            SessionId = sessionId;
        }

        public string SessionId { get; set; }

        public string ToJSON()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
