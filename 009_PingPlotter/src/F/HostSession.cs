using Remoting;

namespace F
{
    /// <summary>
    /// The engine service's host itself as a remoting service ("HostSession"), beside the engine, licence service, alert
    /// system and screen server it serves.
    /// </summary>
    public class HostSession : RemotableService
    {
        public HostSession(IServerTransport transport) : base(transport, nameof(HostSession), true)
        {
        }
    }
}
