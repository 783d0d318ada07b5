using Seldevel.Controller;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// An agent as the web interface lists it.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SentinelDTO
    {
        public string Name { get; set; }

        public string UniqueID { get; set; }

        public SentinelDTO()
        {
        }

        public SentinelDTO(ClientSentinelInfo info)
        {
            Name = info.Name;
            UniqueID = info.UniqueID;
        }
    }
}
