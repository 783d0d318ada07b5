using System.Reflection;
using MessagePack;
using MsgPack.Serialization;

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// This is a slight deviation from how sessions are normally created.  Normally Sentinel will create a new internal SentinelSession
    /// and create a session on the hub.  this message is returned when sentinel does not have a uniqueId and the session is created from 
    /// another module (Wiry.Lnd.Host)
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.SentinelMessage, (byte)8)]
    [MessagePackObject(false)]
    public class CreateNewSessionResultMessage
    {
        /// <summary>
        /// Both attribute sets give each member the same index. With MessagePackObject(false) the
        /// indices are array positions on the wire, so an index must never be reused or renumbered.
        /// </summary>
        [MessagePackMember(0)]
        [Key(0)]
        public string RequestUniqueID { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public bool Successful { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public long SentinelID { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public string SentinelUniqueID { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public string SessionUniqueID { get; set; }

        [MessagePackMember(5)]
        [Key(5)]
        public long SessionID { get; set; }

        [MessagePackMember(6)]
        [Key(6)]
        public string MagnetoUniqueID { get; set; }

        [MessagePackMember(7)]
        [Key(7)]
        public string ErrorMessage { get; set; }

        [MessagePackMember(8)]
        [Key(8)]
        public string TargetIPAddress { get; set; }

        [MessagePackMember(9)]
        [Key(9)]
        public string TargetHostname { get; set; }
        
        [MessagePackMember(10)]
        [Key(10)]
        public int SessionLimit { get; set; }

        [MessagePackMember(11)]
        [Key(11)]
        public int AgentLimit { get; set; }

        /// <summary>
        /// This is the last index, 12. A new member takes 13, so payloads from older senders still
        /// line up key by key.
        /// </summary>
        [MessagePackMember(12)]
        [Key(12)]
        public SessionRefusedReason RefusedReason { get; set; }
    }
}
