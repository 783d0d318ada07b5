using System;
using System.Reflection;

namespace Annotations
{
    /// <summary>
    /// The e-mail settings or addresses do not allow a message to be sent; trying again will not help.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class MailConfigurationException : Exception
    {
        public MailConfigurationException(string message) : base(message)
        {
        }
    }
}
