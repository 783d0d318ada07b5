using System.Reflection;
using MessagePack;
using MsgPack.Serialization;

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// One network interface of an agent's machine.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MessagePackObject(false)]
    public class SentinelNetworkInterfaceData
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string Name { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public string RawName { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public string Type { get; set; }

        /// <summary>
        /// The interface's IPv4 gateway.
        /// </summary>
        [MessagePackMember(3)]
        [Key(3)]
        public string IP { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public string Status { get; set; }

        [MessagePackMember(5)]
        [Key(5)]
        public string Description { get; set; }

        [MessagePackMember(6)]
        [Key(6)]
        public string Id { get; set; }

        /// <summary>
        /// The agent reaches the hub through this interface.
        /// </summary>
        [MessagePackMember(7)]
        [Key(7)]
        public bool ConnectedWith { get; set; }

        [MessagePackMember(8)]
        [Key(8)]
        public int SignalPercentage { get; set; }

        [MessagePackMember(9)]
        [Key(9)]
        public int NoisePercentage { get; set; }

        [MessagePackMember(10)]
        [Key(10)]
        public int Ipv4Priority { get; set; }

        [MessagePackMember(11)]
        [Key(11)]
        public int Ipv6Priority { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.SentinelMessage, (byte)11)]
    [MessagePackObject(false)]
    public class SentinelNetworkInterfaceDataResult
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string RequestId { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public SentinelNetworkInterfaceData[] NicData { get; set; }
    }
}
