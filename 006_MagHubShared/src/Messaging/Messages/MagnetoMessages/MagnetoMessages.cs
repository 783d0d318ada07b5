using System.Reflection;
using MessagePack;
using MsgPack.Serialization;

namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// A console (Magneto) asks an agent, through the hub, to start a trace; the agent answers with a
    /// <see cref="SentinelMessages.CreateNewSessionResultMessage"/>.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.MagnetoMessage, (byte)1)]
    [MessagePackObject(false)]
    public class CreateNewSessionMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string RequestUniqueID { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public long SentinelID { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public string MagnetoUniqueID { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public string SessionUniqueId { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public long SessionID { get; set; }

        [MessagePackMember(5)]
        [Key(5)]
        public string TargetDescription { get; set; }

        [MessagePackMember(6)]
        [Key(6)]
        public uint TraceInterval { get; set; }

        [MessagePackMember(7)]
        [Key(7)]
        public string ConfigID { get; set; }

        [MessagePackMember(8)]
        [Key(8)]
        public string ConfigJson { get; set; }

        [MessagePackMember(9)]
        [Key(9)]
        public string GenericPacketType { get; set; }

        [MessagePackMember(10)]
        [Key(10)]
        public string TargetCloudConnectAccountId { get; set; }
    }

    /// <summary>
    /// Starts a local network discovery on an agent; it answers with an LndRequestAcceptedMessage, then LndDataMessages.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.MagnetoMessage, (byte)2)]
    [MessagePackObject(false)]
    public class LndRequestMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long SentinelID { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public string RequestGuid { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public string MagnetoUniqueID { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public bool UseProtocolArp { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public bool UseProtocolSsdp { get; set; }

        [MessagePackMember(5)]
        [Key(5)]
        public bool UseProtocolSubnetPing { get; set; }

        [MessagePackMember(6)]
        [Key(6)]
        public bool UseProtocolZeroconf { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.MagnetoMessage, (byte)3)]
    [MessagePackObject(false)]
    public class LndStopMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long SentinelID { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public string RequestGuid { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public string MagnetoUniqueID { get; set; }
    }

    /// <summary>
    /// A console asks an agent to send in a support ticket with its logs.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.MagnetoMessage, (byte)4)]
    [MessagePackObject(false)]
    public class SentinelSupportTicketMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long SentinelID { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public string MagnetoUniqueID { get; set; }
    }
}
