/*
 * Defines the payloads about Lnd requests: an acceptance message and a data message that carries
 * an array of LndDeviceData records. The two top-level messages are tagged as Sentinel messages
 * with subtypes 9 and 10. Each member has a MessagePack Key and a MsgPack MessagePackMember with
 * the same index, and MessagePackObject(false) makes the keys array positions. Indexes therefore
 * must not be reordered or reused, or older payloads would map to the wrong members.
 */
using System.Reflection;
using MessagePack;
using MsgPack.Serialization;

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.SentinelMessage, (byte)9)]
    [MessagePackObject(false)]
    public class LndRequestAcceptedMessage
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
    /// Same three leading fields as LndRequestAcceptedMessage at the same indexes, plus the device
    /// records at index 3.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.SentinelMessage, (byte)10)]
    [MessagePackObject(false)]
    public class LndDataMessage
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
        public LndDeviceData[] LndDevices { get; set; }
    }

    /// <summary>
    /// Has no MagHubMessageType tag, so it is not sent on its own; it is embedded in LndDataMessage
    /// and in SentinelSpecialTargetDiscoveredMessage.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MessagePackObject(false)]
    public class LndDeviceData
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string IP { get; set; }

        /// <summary>
        /// This is actually the IEEE string
        /// </summary>
        [MessagePackMember(1)]
        [Key(1)]
        public string MacVendorInfo { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public string MacAddress { get; set; }

        
        [MessagePackMember(3)]
        [Key(3)]
        public float ResponseLatency { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public string[] DiscoveryProtocols { get; set; }

        [MessagePackMember(5)]
        [Key(5)]
        public string[] Descriptions { get; set; }

        [MessagePackMember(6)]
        [Key(6)]
        public string Hostname { get; set; }
    }
}
