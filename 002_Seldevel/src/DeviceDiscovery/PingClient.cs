using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace DeviceDiscovery
{
    /// <summary>
    /// Echoes through the system's ICMP (System.Net.NetworkInformation.Ping), which tells its replies apart from the
    /// packet engine's. The source address and type of service are the system's own.
    /// </summary>
    public class PingClient : IPingClient
    {
        public async Task<PingResult> ProbeAsync(IPAddress destination, IPAddress source, byte ttl, byte typeOfService, int timeout, byte[] payload, CancellationToken cancellationToken)
        {
            using (var ping = new Ping())
            {
                try
                {
                    var reply = await ping.SendPingAsync(destination, TimeSpan.FromMilliseconds(timeout), payload, new PingOptions(ttl, true), cancellationToken);
                    if (reply.Status != IPStatus.Success)
                        return new PingResult(destination, reply.Status.ToString());
                    return new PingResult(destination, reply.Address, TimeSpan.FromMilliseconds(reply.RoundtripTime), reply.Status.ToString());
                }
                catch (PingException ex)
                {
                    return new PingResult(destination, ex.Message);
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
