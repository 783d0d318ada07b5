using System;

namespace MagHubShared.Messaging
{
    public class DataMessageValidationException : Exception
    {
        public DataMessageValidationException(string messageTypeName, string actualMessageAttributes, string expectedMessageAttributes)
            : base($"{messageTypeName} has message attributes {actualMessageAttributes}, expected {expectedMessageAttributes}")
        {
        }
    }
}
