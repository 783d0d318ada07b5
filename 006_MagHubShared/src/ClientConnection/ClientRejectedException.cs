using System;

namespace MagHubShared.ClientConnection
{
    /// <summary>
    /// The hub refused a client's connection.
    /// </summary>
    public class ClientRejectedException : Exception
    {
        public StreamConnectionResult Reason { get; private set; }

        public ClientRejectedException(StreamConnectionResult reason, string message)
            : base(message ?? $"The hub refused the connection: {reason}")
        {
            Reason = reason;
        }
    }
}
