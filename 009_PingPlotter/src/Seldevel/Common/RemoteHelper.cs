using Remoting;

namespace Seldevel.Common
{
    public static class RemoteHelper
    {
        /// <summary>
        /// Registers the program's remoting contracts for a side of the connection: the service (Xamarin) or its client.
        /// </summary>
        public static void Init(ConstructType constructType)
        {
            ContractHelper.Init(constructType, typeof(RemoteHelper).Assembly);
        }
    }
}
