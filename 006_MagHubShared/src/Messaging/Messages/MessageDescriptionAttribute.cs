/*
 * Attribute holding a description text, allowed at most once per class; the text is set only
 * through the constructor because its setter is private.
 */
using System;

namespace MagHubShared.Messaging.Messages
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MessageDescriptionAttribute : Attribute
    {
        public string Description { get; private set; }

        public MessageDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
