/*
 * Per-session sync state, packed with MessagePack, with one Last…ID value per session data type,
 * its own MagnetoSyncStateID and a TraceStatus. Through ISessionSyncState it exposes the Last…ID
 * values that SessionSyncStateExtensions reads and compares. Its keys differ from
 * SentinelSessionSyncState's, for example LastHostUpdateID is key 4 here and key 6 there, so bytes
 * packed from one class cannot be unpacked as the other.
 */
using MsgPack.Serialization;
using MessagePack;
using System.Reflection;

namespace MagHubShared.SessionSyncState
{
    [Obfuscation(ApplyToMembers = true)]
    [MessagePackObject(false)]
    public class MagnetoSessionSyncState : ISessionSyncState
    {
        [MessagePackMember(0)]
        [Key(0)]
        public long MagnetoSyncStateID { get; set; }

        [MessagePackMember(1)]
        [Key(1)]
        public long SentinelID { get; set; }

        [MessagePackMember(2)]
        [Key(2)]
        public long SessionID { get; set; }

        [MessagePackMember(3)]
        [Key(3)]
        public string SessionUniqueID { get; set; }

        [MessagePackMember(4)]
        [Key(4)]
        public long LastHostUpdateID { get; set; }

        [MessagePackMember(5)]
        [Key(5)]
        public long LastRouteID { get; set; }

        [MessagePackMember(6)]
        [Key(6)]
        public long LastSampleSetID { get; set; }

        [MessagePackMember(7)]
        [Key(7)]
        public long LastCommentUpdateID { get; set; }

        [MessagePackMember(8)]
        [Key(8)]
        public long LastExceptionBundleID { get; set; }

        [MessagePackMember(9)]
        [Key(9)]
        public TraceStatusEnum TraceStatus { get; set; }

        /// <summary>
        /// Shallow copy; every field is a value type or an immutable string, so changing the copy
        /// leaves the original intact.
        /// </summary>
        public MagnetoSessionSyncState Clone()
        {
            return (MagnetoSessionSyncState) MemberwiseClone();
        }
    }
}
