using System;

namespace AlertClient
{
    /// <summary>
    /// The squad is open in another engine.
    /// </summary>
    public class SessionAlreadyInUseException : Exception
    {
        public SessionAlreadyInUseException(string message) : base(message)
        {
        }
    }
}
