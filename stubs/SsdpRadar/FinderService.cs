// Stand-in for SsdpRadar (not served): finds UPnP devices with SSDP. It sends M-SEARCH requests over UDP, reads
// the headers of the answers and fetches each device's description (its friendly name) from the answer's LOCATION.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Xml.Linq;

namespace SsdpRadar
{
    // What a device's description document says of it.
    public class SsdpDeviceInfo
    {
        public string FriendlyName { get; set; }
    }

    // One answering device: its address, the answer's headers and its description (null when it could not be read).
    public class SsdpDevice
    {
        public IPAddress RemoteEndPoint { get; set; }
        public string Server { get; set; }
        public string Location { get; set; }
        public string Usn { get; set; }
        public SsdpDeviceInfo Info { get; set; }
    }

    public static class FinderService
    {
        // Where the searches go: the SSDP multicast group, or one host's address and port.
        public static IPEndPoint SearchEndPoint = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);

        private const string Search = "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: ssdp:all\r\n\r\n";

        // Sends searchCount searches, searchInterval apart, and streams each device (once per location) that answers
        // until searchTime has passed; the stream then completes.
        public static ISourceBlock<SsdpDevice> StreamDevices(int searchCount, TimeSpan searchInterval, TimeSpan searchTime, CancellationToken token)
        {
            var devices = new BufferBlock<SsdpDevice>();
            Task.Run(() => FindAsync(devices, searchCount, searchInterval, searchTime, token))
                .ContinueWith(task => devices.Complete());
            return devices;
        }

        private static async Task FindAsync(BufferBlock<SsdpDevice> devices, int searchCount, TimeSpan searchInterval, TimeSpan searchTime, CancellationToken token)
        {
            using (var searching = CancellationTokenSource.CreateLinkedTokenSource(token))
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)))
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
            {
                searching.CancelAfter(searchTime);
                var target = SearchEndPoint;
                _ = SendSearchesAsync(udp, target, searchCount, searchInterval, searching.Token);
                var locations = new HashSet<string>();
                try
                {
                    while (true)
                    {
                        var answer = await udp.ReceiveAsync(searching.Token);
                        var device = Parse(answer.Buffer, answer.RemoteEndPoint.Address);
                        if (device == null || !locations.Add(device.Location ?? device.RemoteEndPoint + device.Usn))
                            continue;
                        device.Info = await ReadInfoAsync(http, device.Location, searching.Token);
                        devices.Post(device);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private static async Task SendSearchesAsync(UdpClient udp, IPEndPoint target, int searchCount, TimeSpan searchInterval, CancellationToken token)
        {
            var request = Encoding.ASCII.GetBytes(Search);
            try
            {
                for (int i = 0; i < searchCount; i++)
                {
                    if (i > 0)
                        await Task.Delay(searchInterval, token);
                    await udp.SendAsync(request, target, token);
                }
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex is SocketException || ex is ObjectDisposedException)
            {
            }
        }

        // An answer ("HTTP/1.1 200 OK" and headers); anything else (another host's search, a notification) is null.
        internal static SsdpDevice Parse(byte[] answer, IPAddress from)
        {
            var lines = Encoding.UTF8.GetString(answer).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (!lines[0].StartsWith("HTTP/1.1 200", StringComparison.OrdinalIgnoreCase))
                return null;
            var headers = lines.Skip(1)
                .Select(line => line.Split(new[] { ':' }, 2))
                .Where(parts => parts.Length == 2)
                .GroupBy(parts => parts[0].Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(group => group.Key, group => group.First()[1].Trim(), StringComparer.OrdinalIgnoreCase);
            headers.TryGetValue("SERVER", out var server);
            headers.TryGetValue("LOCATION", out var location);
            headers.TryGetValue("USN", out var usn);
            return new SsdpDevice { RemoteEndPoint = from, Server = server, Location = location, Usn = usn };
        }

        private static async Task<SsdpDeviceInfo> ReadInfoAsync(HttpClient http, string location, CancellationToken token)
        {
            if (!Uri.TryCreate(location, UriKind.Absolute, out var uri))
                return null;
            try
            {
                var description = XDocument.Parse(await http.GetStringAsync(uri, token));
                var name = description.Descendants().FirstOrDefault(element => element.Name.LocalName == "friendlyName");
                return name == null ? null : new SsdpDeviceInfo { FriendlyName = name.Value.Trim() };
            }
            catch (Exception ex) when (!(ex is OperationCanceledException) || !token.IsCancellationRequested)
            {
                return null;
            }
        }
    }
}
