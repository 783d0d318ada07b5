using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.PacketGenerator;
using Seldevel.PacketGenerator.Apple;

namespace e
{
    /// <summary>
    /// UDP probes (IPv4): each probe is a datagram with the hop's TTL to a port of the settings' range on the target;
    /// the router where the TTL runs out answers "time exceeded" and the target "port unreachable", both ICMP messages
    /// that quote the probe's UDP header, by whose source port the answer is matched to its probe.
    /// </summary>
    public class UnixUdpPacketGen : IPacketGenerator
    {
        private readonly ConcurrentDictionary<int, Probe> pending = new ConcurrentDictionary<int, Probe>();
        private Socket icmpSocket;
        private CancellationTokenSource running;
        private int sequence;

        public event EventHandler<PacketInformation> PacketCompleted;

        private class Probe
        {
            public PacketInformation Packet;
            public Socket Socket;
        }

        public void Start()
        {
            running = new CancellationTokenSource();
            icmpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
            icmpSocket.Bind(new IPEndPoint(IPAddress.Any, 0));
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public void EnsureStarted()
        {
            if (running == null)
                Start();
        }

        public void Stop()
        {
            running?.Cancel();
            icmpSocket?.Close();
            running = null;
            foreach (int port in pending.Keys)
                if (pending.TryRemove(port, out Probe probe))
                    probe.Socket.Dispose();
        }

        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (PacketInformation packet in packetRequests)
            {
                if (packet.TargetAddress.AddressFamily != AddressFamily.InterNetwork)
                {
                    packet.SetNotParticipating("UDP probes are sent over IPv4 only.");
                    PacketCompleted?.Invoke(this, packet);
                    continue;
                }
                ushort portStart = 33434, portEnd = 33625;
                if (packet.GeneratorSettings is UnixUdpPacketGenSettings)
                    packet.GetUdpPorts(ref portStart, ref portEnd);
                int port = portStart + Interlocked.Increment(ref sequence) % (portEnd - portStart + 1);
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                socket.Ttl = (short)packet.Hop;
                var probe = new Probe { Packet = packet, Socket = socket };
                int localPort = ((IPEndPoint)socket.LocalEndPoint).Port;
                pending[localPort] = probe;
                packet.SetSentNow();
                try
                {
                    socket.SendTo(DeviceDiscovery.PayloadBuilder.Build(packet.PacketSize - 28, packet.Cargo), new IPEndPoint(packet.TargetAddress, port));
                }
                catch (SocketException)
                {
                    Complete(localPort, null);
                    continue;
                }
                Task.Delay(packet.Timeout).ContinueWith(t => Complete(localPort, null));
            }
        }

        // The probe sent from the port is answered by the address, or timed out (no address).
        private void Complete(int localPort, IPAddress replyAddress)
        {
            if (!pending.TryRemove(localPort, out Probe probe))
                return;
            probe.Socket.Dispose();
            if (replyAddress == null)
            {
                probe.Packet.SetDidTimeout();
            }
            else
            {
                probe.Packet.SetDidReplyNow();
                probe.Packet.SetReplyAddress(replyAddress);
            }
            PacketCompleted?.Invoke(this, probe.Packet);
        }

        private void Receive()
        {
            var buffer = new byte[1500];
            CancellationToken token = running.Token;
            while (!token.IsCancellationRequested)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = icmpSocket.ReceiveFrom(buffer, ref from);
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (SocketException)
                {
                    continue;
                }
                // IPv4 header, ICMP header (8 bytes: type 11 time exceeded or 3 unreachable), quoted IPv4 header, UDP header
                int icmp = (buffer[0] & 0x0f) * 4;
                if (length < icmp + 8 + 20 || (buffer[icmp] != 11 && buffer[icmp] != 3))
                    continue;
                int quoted = icmp + 8;
                int udp = quoted + (buffer[quoted] & 0x0f) * 4;
                if (length < udp + 4 || buffer[quoted + 9] != (byte)ProtocolType.Udp)
                    continue;
                Complete((buffer[udp] << 8) | buffer[udp + 1], ((IPEndPoint)from).Address);
            }
        }
    }
}
