using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks.Dataflow;

namespace DeviceDiscovery
{
    /// <summary>
    /// The subnet sweep: one echo to every address of the local IPv4 subnets, each result streamed as it comes.
    /// </summary>
    public static class ScanSources
    {
        private const int ParallelProbes = 64;
        private const int TimeoutMilliseconds = 1000;
        private const byte TimeToLive = 64;
        // A larger subnet is swept over the /24 around the interface's own address.
        private const int NarrowestSweepPrefix = 24;

        public static ISourceBlock<PingResult> A(Func<IPingClient> pingClientFactory, Action<Exception> onError, CancellationToken token)
        {
            return A(pingClientFactory, LocalSubnets(), onError, token);
        }

        /// <summary>
        /// Pings each target with one client of the factory; the stream completes when every target has its result.
        /// </summary>
        public static ISourceBlock<PingResult> A(Func<IPingClient> pingClientFactory, IEnumerable<IPAddress> targets, Action<Exception> onError, CancellationToken token)
        {
            var results = new BufferBlock<PingResult>();
            var client = pingClientFactory();
            var payload = PayloadBuilder.Build(IcmpPackets.DefaultPayloadSize, null);
            var probes = new ActionBlock<IPAddress>(async target =>
            {
                try
                {
                    results.Post(await client.ProbeAsync(target, null, TimeToLive, 0, TimeoutMilliseconds, payload, token));
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    onError?.Invoke(ex);
                }
            }, new ExecutionDataflowBlockOptions { MaxDegreeOfParallelism = ParallelProbes, CancellationToken = token });
            foreach (var target in targets)
                probes.Post(target);
            probes.Complete();
            probes.Completion.ContinueWith(task =>
            {
                client.Dispose();
                results.Complete();
            });
            return results;
        }

        private static IEnumerable<IPAddress> LocalSubnets()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Where(unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork)
                .SelectMany(unicast => SubnetHosts(unicast.Address, Math.Max(unicast.PrefixLength, NarrowestSweepPrefix)))
                .Distinct();
        }

        // The host addresses of the subnet: all but its network and broadcast addresses.
        private static IEnumerable<IPAddress> SubnetHosts(IPAddress address, int prefixLength)
        {
            var bytes = address.GetAddressBytes();
            uint own = (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
            uint mask = uint.MaxValue << (32 - prefixLength);
            for (uint host = (own & mask) + 1; host < (own | ~mask); host++)
                yield return new IPAddress(new[] { (byte)(host >> 24), (byte)(host >> 16), (byte)(host >> 8), (byte)host });
        }
    }
}
