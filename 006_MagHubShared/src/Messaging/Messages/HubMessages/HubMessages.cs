using System;
using System.Reflection;
using MessagePack;
using MsgPack.Serialization;

namespace MagHubShared.Messaging.Messages.HubMessages
{
    [Obfuscation(ApplyToMembers = true)]
    public enum ClientPlatform : byte
    {
        Unknown = 0,
        Windows = 1,
        Mac = 2,
        Linux = 3
    }

    /// <summary>
    /// Keeps a connection alive; the hub sends one at the interval a client set with <see cref="SetHeartbeatIntervalMessage"/>.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.HubMessage, (byte)3)]
    [MessagePackObject(false)]
    public class HeartbeatMessage
    {
    }

    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.HubMessage, (byte)4)]
    [MessagePackObject(false)]
    public class SetHeartbeatIntervalMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public TimeSpan Interval { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.HubMessage, (byte)5)]
    [MessagePackObject(false)]
    public class ClientDetailsMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public DateTime Timestamp { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public string UniqueID { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public ClientPlatform Platform { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public bool ServiceRunning { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public string Version { get; set; }

        [MessagePackMember(5)]
        [Key(5)]
        public string MachineID { get; set; }

        [MessagePackMember(6)]
        [Key(6)]
        public string MachineName { get; set; }
    }

    /// <summary>
    /// The hub closes one of an agent's sessions (the agent's client raises SentinelSessionClosed with it).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.HubMessage, (byte)6)]
    [MessagePackObject(false)]
    public class CloseMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string Reason { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public long SentinelID { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public long SessionID { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public string SessionUniqueID { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.HubMessage, (byte)7)]
    [MessagePackObject(false)]
    public class AutoUpdateProgressMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string ProgressMessage { get; set; }
    }

    /// <summary>
    /// An update of the program the hub sends an agent: its version and the bytes of its zip archive. The agent installs
    /// it and reports its progress with <see cref="AutoUpdateProgressMessage"/>s.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.HubMessage, (byte)8)]
    [MessagePackObject(false)]
    public class AutoUpdateMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string Version { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public byte[] FileBytes { get; set; }
    }
}
