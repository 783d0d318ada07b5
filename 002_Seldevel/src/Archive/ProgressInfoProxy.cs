using Remoting;
using Seldevel.Model;

namespace Archive
{
    /// <summary>
    /// A client's handle on the progress of a load or save that the engine service runs (IPingServer.CreateProgressInfo).
    /// </summary>
    [ConstructClass(ConstructType.Client)]
    public class ProgressInfoProxy : Remotable, IProgressInfo
    {
        public string LoaderID => ContractID;

        public event ProgressChangedHandler ProgressChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }

        public void Cancel() => DoRemoteFunction(nameof(Cancel));
    }
}
