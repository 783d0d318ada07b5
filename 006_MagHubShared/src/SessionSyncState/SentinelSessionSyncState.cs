/*
 * Holds, for one session, its identifiers, trace settings and status, the five Last…ID values that
 * SessionSyncStateExtensions reads per data type, and configuration fields. It travels in
 * SessionSyncStatesMessage.SyncStates. Key and MessagePackMember indexes match on every property,
 * so both serializers use the same 16-slot array layout.
 */
using System.Reflection;
using MsgPack.Serialization;
using MessagePack;

namespace MagHubShared.SessionSyncState
{
    [Obfuscation(ApplyToMembers = true)]
    [MessagePackObject(false)]
    public class SentinelSessionSyncState : ISessionSyncState
    {
        [Key(0)]
        [MessagePackMember(0)]
        public long SentinelID { get; set; }

        [Key(1)]
        [MessagePackMember(1)]
        public long SessionID { get; set; }

        [Key(2)]
        [MessagePackMember(2)]
        public string SessionUniqueID { get; set; }

        [Key(3)]
        [MessagePackMember(3)]
        public string OriginalTarget { get; set; }
        

        /// <summary>
        /// Wider than SampleSetMessageData.TraceInterval, which is a uint, so values coming from
        /// there always fit.
        /// </summary>
        [Key(4)]
        [MessagePackMember(4)]
        public long TraceInterval { get; set; }

        [Key(5)]
        [MessagePackMember(5)]
        public TraceStatusEnum TraceStatus { get; set; }

        [Key(6)]
        [MessagePackMember(6)]
        public long LastHostUpdateID { get; set; }

        [Key(7)]
        [MessagePackMember(7)]
        public long LastRouteID { get; set; }

        [Key(8)]
        [MessagePackMember(8)]
        public long LastSampleSetID { get; set; }

        [Key(9)]
        [MessagePackMember(9)]
        public long LastCommentUpdateID { get; set; }

        [Key(10)]
        [MessagePackMember(10)]
        public long LastExceptionBundleID { get; set; }

        [Key(11)]
        [MessagePackMember(11)]
        public long LastConfigUpdateID { get; set; }

        [Key(12)]
        [MessagePackMember(12)]
        public string ConfigurationJSON { get; set; }

        [Key(13)]
        [MessagePackMember(13)]
        public string ConfigurationID { get; set; }

        [Key(14)]
        [MessagePackMember(14)]
        public string GenericPacketType { get; set; }

        /// <summary>
        /// Nullable, so a missing account packs as nil instead of 0 and can be told apart from a
        /// real ID.
        /// </summary>
        [Key(15)]
        [MessagePackMember(15)]
        public long? CloudConnectAccountId { get; set; }


        /// <summary>
        /// Shallow copy; the reference-typed fields are immutable strings, so setting the copy's
        /// properties leaves the original unchanged.
        /// </summary>
        public SentinelSessionSyncState Clone()
        {
            return (SentinelSessionSyncState)MemberwiseClone();
        }
    }
}
