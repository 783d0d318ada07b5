using Remoting;

namespace Archive
{
    /// <summary>
    /// A client's handle on a collector that the engine service holds.
    /// </summary>
    public class CollectorProxy : Remotable
    {
    }
}
