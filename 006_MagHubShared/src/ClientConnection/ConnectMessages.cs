using System.Reflection;
using MagHubShared.Messaging;
using MessagePack;
using MsgPack.Serialization;

namespace MagHubShared.ClientConnection
{
    /// <summary>
    /// What the hub answers a connecting client.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public enum StreamConnectionResult : byte
    {
        Accepted,
        InvalidCredentials,
        SentinelDisabled,
        SentinelDeleted
    }

    /// <summary>
    /// The first message a client sends on a new hub connection.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.HubMessage, (byte)1)]
    [MessagePackObject(false)]
    public class ConnectMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public string UniqueID { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public string SecurityKey { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public string MachineID { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public string Version { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public int Platform { get; set; }

        /// <summary>
        /// Id of the last numbered message the client received from the hub, so the hub goes on from there.
        /// </summary>
        [MessagePackMember(5)]
        [Key(5)]
        public long LastMessageReceivedID { get; set; }
    }

    /// <summary>
    /// The hub's answer to a <see cref="ConnectMessage"/>.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.HubMessage, (byte)2)]
    [MessagePackObject(false)]
    public class ConnectResponseMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public StreamConnectionResult Result { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public long SentinelID { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public string ErrorMessage { get; set; }
    }
}
