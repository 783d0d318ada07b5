using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using AlertLog.Views;
using DeviceDiscovery;
using Seldevel.NetworkDiscovery;
using SsdpRadar;
using Xunit;

namespace PingPlotter.Tests
{
    // Local device discovery on loopback only: no probe, search or answer leaves 127.0.0.0/8 (the subnet scan: the network
    // namespace the test makes).
    public class DeviceDiscoveryTests
    {
        private class OneNeighbour : IProbeResults
        {
            public IList<HostAddressPair> GetEntries() =>
                new[] { new HostAddressPair(IPAddress.Parse("127.0.0.2"), PhysicalAddress.Parse("00-1B-63-01-02-03")) };
        }

        // Runs one scan until the registry has a device for the address, and returns that device.
        private static async Task<DeviceInfo> FindAsync(Func<DeviceRegistry, CancellationToken, Task> scan, IPAddress address)
        {
            var registry = new DeviceRegistry();
            var found = new TaskCompletionSource<DeviceInfo>(TaskCreationOptions.RunContinuationsAsynchronously);
            registry.A(args => { if (args.Device.IPAddress.Equals(address)) found.TrySetResult(args.Device); });
            using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            var scanning = scan(registry, stop.Token);
            await Task.WhenAny(found.Task, scanning, Task.Delay(Timeout.Infinite, stop.Token));
            stop.Cancel();
            Assert.True(found.Task.IsCompleted, "no device found at " + address);
            return found.Task.Result;
        }

        private class NoNames : IAddressResolver
        {
            public string[] ResolveAddresses(IPAddress address, bool useCache) => new string[0];
            public void Dispose() { }
        }

        // The Local Devices panel's view model, with its packet engine pinger, scans the subnet of a namespace whose two ends of
        // a veth pair have 10.77.0.2/28 and 10.77.0.10/28 (they answer; the rest of the /28 does not); sorted by its IP column
        // as the panel sorts, .2 comes before .10. Stopped within 1.5 s: the sweep (whose unanswered probes time out after 1 s)
        // repeats only a second after it ends, on a thread outside the namespace.
        [Fact]
        public async Task ViewModelListsTheDevicesOfASubnetScanAndSortsThem()
        {
            var ns = "pp-lnd-" + Environment.ProcessId;
            PacketEngineTests.Run("ip", $"netns add {ns}");
            try
            {
                PacketEngineTests.Run("ip", $"-n {ns} link set lo up");
                PacketEngineTests.Run("ip", $"-n {ns} link add v0 type veth peer name v1");
                PacketEngineTests.Run("ip", $"-n {ns} addr add 10.77.0.2/28 dev v0");
                PacketEngineTests.Run("ip", $"-n {ns} addr add 10.77.0.10/28 dev v1");
                PacketEngineTests.Run("ip", $"-n {ns} link set v0 up");
                PacketEngineTests.Run("ip", $"-n {ns} link set v1 up");
                var viewModel = NetworkScanner.Create<PacketPinger, ArpTable, NoNames>();
                viewModel.Mdns.IsEnabled = viewModel.Ssdp.IsEnabled = viewModel.Arp.IsEnabled = false;
                var found = new TaskCompletionSource<DeviceInfo[]>(TaskCreationOptions.RunContinuationsAsynchronously);
                viewModel.AddResultHandler(args => { if (viewModel.GetDevices().Count() == 2) found.TrySetResult(viewModel.GetDevices().ToArray()); });

                // The sweep reads the interfaces, and the pinger's engine opens its sockets, on the thread that starts the scan.
                int entered = -1;
                var start = new Thread(() =>
                {
                    using var probeNs = File.OpenHandle("/run/netns/" + ns);
                    if ((entered = PacketEngineTests.setns((int)probeNs.DangerousGetHandle(), 0x40000000)) == 0)
                        viewModel.Start();
                });
                start.Start();
                start.Join();
                Assert.Equal(0, entered);
                await Task.WhenAny(found.Task, Task.Delay(1500));
                viewModel.Dispose();

                Assert.True(found.Task.IsCompleted, "the scan did not list both addresses");
                var sorted = found.Task.Result.OrderBy(device => device.GetColumnValue(DeviceInfoColumnType.IP));
                Assert.Equal(new[] { "10.77.0.2", "10.77.0.10" }, sorted.Select(device => device.IPAddressText));
                Assert.All(sorted, device => Assert.Equal(new[] { StringConstants.PROTO_SUBNET_SCAN_NAME }, device.ProtocolList));
            }
            finally
            {
                PacketEngineTests.Run("ip", $"netns del {ns}");
            }
        }

        [Fact]
        public async Task SweepOfALoopbackRangeFindsTheHostsThatAnswer()
        {
            var targets = Enumerable.Range(1, 6).Select(host => IPAddress.Parse("127.0.0." + host)).ToList();
            var errors = new List<Exception>();

            var sweep = ScanSources.A(() => new PingClient(), targets, errors.Add, CancellationToken.None);
            var results = new List<PingResult>();
            while (await sweep.OutputAvailableAsync())
                results.Add(await sweep.ReceiveAsync());

            Assert.Empty(errors);
            Assert.Equal(targets.OrderBy(t => t.ToString()), results.Select(r => r.Address).OrderBy(t => t.ToString()));
            Assert.All(results, r => Assert.False(r.IsTimedOut, r.ToString()));
            Assert.All(results, r => Assert.Equal(r.Address, r.ResponseAddress));
        }

        // The ARP table, which could not be read the first time, is read again.
        [Fact]
        public async Task ArpEntryGetsTheVendorOfItsMacPrefix()
        {
            int reads = 0;
            var scanner = new DeviceScanner(() => new PingClient(), () => reads++ == 0 ? throw new IOException("ARP table busy") : new OneNeighbour(), () => new ReverseDnsResolver());
            scanner.LoadVendorDatabase();
            scanner.Matcher = await scanner.MatcherTask;

            var device = await FindAsync(scanner.ScanArpAsync, IPAddress.Parse("127.0.0.2"));

            Assert.Equal("Apple, Inc.", device.Vendor);
            Assert.Equal("00:1B:63:01:02:03", device.MacAddressText);
            Assert.Equal(new[] { "ARP" }, device.ProtocolList);
        }

        [Fact]
        public async Task SsdpAnswerFromALoopbackResponderNamesTheDevice()
        {
            using var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            using var stop = new CancellationTokenSource();
            _ = Task.Run(async () =>
            {
                var answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nST: upnp:rootdevice\r\n" +
                    "USN: uuid:test::upnp:rootdevice\r\nSERVER: Linux/6.1 UPnP/1.0 TestBox/2.0\r\n\r\n");
                while (!stop.IsCancellationRequested)
                {
                    var search = await responder.ReceiveAsync(stop.Token);
                    if (Encoding.ASCII.GetString(search.Buffer).StartsWith("M-SEARCH * HTTP/1.1"))
                        await responder.SendAsync(answer, search.RemoteEndPoint, stop.Token);
                }
            });
            FinderService.SearchEndPoint = (IPEndPoint)responder.Client.LocalEndPoint;
            var scanner = new DeviceScanner(() => new PingClient(), () => new OneNeighbour(), () => new ReverseDnsResolver());

            var device = await FindAsync(scanner.ScanSsdpAsync, IPAddress.Loopback);
            stop.Cancel();

            Assert.Equal(new[] { "SSDP" }, device.ProtocolList);
            Assert.Equal(new[] { "Linux/6.1 UPnP/1.0 TestBox/2.0" }, device.DescriptionList);
        }
    }
}
