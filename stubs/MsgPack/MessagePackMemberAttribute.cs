// Stand-in for MsgPack.Cli (not served): the member-id attribute the hub messages carry.
// Serialization itself is done by the served MessagePack package through its [Key] attributes.
using System;

namespace MsgPack.Serialization
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class MessagePackMemberAttribute : Attribute
    {
        public int Id { get; }

        public MessagePackMemberAttribute(int id)
        {
            Id = id;
        }
    }
}
