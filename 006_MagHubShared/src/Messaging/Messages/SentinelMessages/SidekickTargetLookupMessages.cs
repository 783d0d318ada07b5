using System.Reflection;
using MessagePack;
using MsgPack.Serialization;

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    /// <summary>
    /// Asks an agent for the devices of one of its special targets (its local network, or another named lookup).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.SentinelMessage, (byte)12)]
    [MessagePackObject(false)]
    public class SidekickTargetLookupMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string SpecialName { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.SentinelMessage, (byte)13)]
    [MessagePackObject(false)]
    public class SidekickTargetLookupResultMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string SpecialName { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public LndDeviceData[] LndDevices { get; set; }
    }
}
