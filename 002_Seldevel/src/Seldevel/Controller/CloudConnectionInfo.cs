using System.Reflection;
using MagHubClient;
using Remoting;
using Seldevel.Model;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class SentinelConnectionInfo : ISentinelConnectionInfo
    {
        public MagHubClientConnectionState ConnectionState { get; set; }
        public int OpenSentinelSessions { get; set; }
        public string LastConnectionErrorMessage { get; set; }
    }

    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class MagnetoConnectionInfo : IMagnetoConnectionInfo
    {
        public MagHubClientConnectionState ConnectionState { get; set; }
        public int OpenMagnetoSessions { get; set; }
        public string LastConnectionErrorMessage { get; set; }
        public string MagnetoUniqueId { get; set; }
    }
}
