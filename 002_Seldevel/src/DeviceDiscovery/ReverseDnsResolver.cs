using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace DeviceDiscovery
{
    /// <summary>
    /// The names of an address by reverse DNS (System.Net.Dns); none when it has none. Nothing is cached.
    /// </summary>
    public class ReverseDnsResolver : IAddressResolver
    {
        public string[] ResolveAddresses(IPAddress address, bool useCache)
        {
            try
            {
                var entry = Dns.GetHostEntry(address);
                return new[] { entry.HostName }.Concat(entry.Aliases).ToArray();
            }
            catch (SocketException)
            {
                return new string[0];
            }
        }

        public void Dispose()
        {
        }
    }
}
