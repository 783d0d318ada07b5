/*
 * Creates a DataMessageValidationException and returns it for the caller to throw, passing the
 * actual attributes ahead of the expected ones to its constructor.
 */
using System;

namespace MagHubShared.Messaging
{
    public class MessageAttributesValidation
    {
        public static Exception InvalidMessageAttributes(string messageTypeName, string expectedMessageAttributes, string actualMessageAttributes)
        {
            var exc = new DataMessageValidationException(messageTypeName, actualMessageAttributes, expectedMessageAttributes);
            return exc;
        }
    }
}
