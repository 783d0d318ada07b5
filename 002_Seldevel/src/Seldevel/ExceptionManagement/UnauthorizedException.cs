using System;
using System.Reflection;

namespace Seldevel.ExceptionManagement
{
    /// <summary>
    /// The request's user is not logged in or may not do it: the web interface answers 401 Unauthorized.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class UnauthorizedException : Exception
    {
        public UnauthorizedException()
        {
        }

        public UnauthorizedException(string message) : base(message)
        {
        }

        public UnauthorizedException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
