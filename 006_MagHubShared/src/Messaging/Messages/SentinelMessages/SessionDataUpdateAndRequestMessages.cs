/*
 * Defines the per-item session data records and the two Sentinel messages that carry session data
 * and sync state. The five record classes all put ObjectID at key 0 and implement
 * ISentinelMessageIncrementingData and ILowPriorityMessage. SessionDataTypeMapping pairs each
 * record class with a SessionDataType, so a SessionDataUpdateMessage names its DataType and holds
 * the packed records in Data. SessionSyncStatesMessage carries SentinelSessionSyncState entries
 * whose Last…ID fields are read per data type through SessionSyncStateExtensions.
 */
using MagHubShared.SessionSyncState;
using MessagePack;
using MsgPack.Serialization;
using System.Reflection;

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    [Obfuscation(ApplyToMembers = true)]
    [MessagePackObject(false)]
    public class HostMessageData : ISentinelMessageIncrementingData, ILowPriorityMessage
    {
        /// <summary>
        /// Keys are array positions under MessagePackObject(false), so a new field needs a new,
        /// higher index to keep older payloads mapping correctly.
        /// </summary>
        [MessagePackMember(0)]
        [Key(0)]
        public long ObjectID { get; set; }
        
        [MessagePackMember(1)]
        [Key(1)]
        public int HostID { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public string IPAddress { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public string Hostname { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public string Alias { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [MessagePackObject(false)]
    public class RouteMessageData : ISentinelMessageIncrementingData, ILowPriorityMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long ObjectID { get; set; }
        
        [MessagePackMember(1)]
        [Key(1)]
        public int[] HostIDs { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [MessagePackObject(false)]
    public class SampleSetMessageData : ISentinelMessageIncrementingData, ILowPriorityMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long ObjectID { get; set; }
        
        [MessagePackMember(1)]
        [Key(1)]
        public long RouteID { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public byte[] Latencies { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public long SampleSetDateTime { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public bool IsStartTrace { get; set; }

        /// <summary>
        /// Narrower than SentinelSessionSyncState.TraceInterval, which is a long; values going from
        /// here to there always fit, but the other way needs a range check.
        /// </summary>
        [MessagePackMember(5)]
        [Key(5)]
        public uint TraceInterval { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [MessagePackObject(false)]
    public class CommentMessageData : ISentinelMessageIncrementingData, ILowPriorityMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long ObjectID { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public long CommentID { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public long DateTime { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public string CommentValue { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public bool Deleted { get; set; }
    }

    [Obfuscation(ApplyToMembers = true)]
    [MessagePackObject(false)]
    public class ExceptionBundleMessageData : ISentinelMessageIncrementingData, ILowPriorityMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long ObjectID { get; set; }
        
        [MessagePackMember(1)]
        [Key(1)]
        public string ExceptionBundleJson { get; set; }
    }

    /// <summary>
    /// New data of one kind of an agent's session, for the console that started it: the items of
    /// <see cref="DataType"/>'s class (<see cref="SessionDataTypeMapping"/>) packed as one array, in increasing ObjectID order.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.SentinelMessage, (byte)1)]
    [MessagePackObject(false)]
    public class SessionDataUpdateMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long SentinelID { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public long SessionID { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public string SessionUniqueID { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public string MagnetoUniqueID { get; set; }

        /// <summary>
        /// Chooses how Data is unpacked; for example Route means Data holds RouteMessageData items,
        /// and a value outside the five mapped ones makes GetTypeForSessionData throw.
        /// </summary>
        [MessagePackMember(4)]
        [Key(4)]
        public SessionDataType DataType { get; set; }

        /// <summary>
        /// Holds bytes rather than typed items, so this one envelope class serves every data type;
        /// the receiver must read DataType before unpacking it.
        /// </summary>
        [MessagePackMember(5)]
        [Key(5)]
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// The hub's sync states of an agent's sessions: the sessions the agent is to run, whether each is running or stopped,
    /// and the last data of each that the hub holds, so the agent sends on from there.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    [MagHubMessageType(MagHubMessageRootType.SentinelMessage, (byte)2)]
    [MessagePackObject(false)]
    public class SessionSyncStatesMessage
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long SentinelID { get; set; }

        /// <summary>
        /// Each entry has its own SentinelID besides the one on this message; nothing in this class
        /// makes the two agree.
        /// </summary>
        [MessagePackMember(1)]
        [Key(1)]
        public SentinelSessionSyncState[] SyncStates { get; set; }
    }
}
