using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading.Tasks;
using Caching;

namespace SelfHostedWebAPI.Services
{
    /// <summary>
    /// Resolves the targets the web interface is given (the data service, the sidekick).
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public abstract class HostResolver : DnsResolver
    {
        /// <summary>
        /// The address the engine's machine has on its network (not loopback), in the target's address family; loopback
        /// when the machine has none.
        /// </summary>
        public static Task<IPAddress> GetServerPublicIP(HostResolver resolver, TargetResolver target)
        {
            IPAddress address = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses.Select(unicast => unicast.Address))
                .FirstOrDefault(ip => ip.AddressFamily == target.E().AddressFamily && !IPAddress.IsLoopback(ip) && !ip.IsIPv6LinkLocal);
            return Task.FromResult(address ?? IPAddress.Loopback);
        }
    }

    /// <summary>
    /// The resolver the self-hosted web server binds: the engine's own machine.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class DefaultServiceBinding : HostResolver
    {
    }
}
