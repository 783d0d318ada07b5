/*
 * Attribute that tags a message class with a root type and a one-byte subtype, which the
 * constructor stores in public read-only fields that stay fixed afterwards.
 */
using System;
using System.Reflection;

namespace MagHubShared.Messaging
{
    [Obfuscation(ApplyToMembers = true)]
    public class MagHubMessageTypeAttribute : Attribute
    {
        public readonly MagHubMessageRootType MessageType;
        public readonly byte MessageSubType;
        
        public MagHubMessageTypeAttribute(
            MagHubMessageRootType messageType,
            byte messageSubType)
        {
            this.MessageType = messageType;
            this.MessageSubType = messageSubType;
        }
    }
}
