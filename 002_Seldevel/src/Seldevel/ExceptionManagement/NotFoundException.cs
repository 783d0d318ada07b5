using System;
using System.Reflection;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// A thing the request names does not exist: the web interface answers 404 Not Found.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class NotFoundException : Exception
    {
        public NotFoundException()
        {
        }

        public NotFoundException(string message) : base(message)
        {
        }

        public NotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
