using Remoting;
using Seldevel.Controller;

namespace Archive
{
    /// <summary>
    /// A client's handle on the events of one host of a collector that the engine service holds (ICollector.GetHostEvents).
    /// </summary>
    [ConstructClass(ConstructType.Client)]
    public class HostEventsProxy : Remotable, IHostEvents
    {
        public int HostID { get; set; }

        public event TraceEventHandler TraceHop { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event HostNameResolvedHandler HostNameChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
    }
}
