using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using IcmpSockets;
using Seldevel.PacketGenerator;
using Xunit;

namespace PingPlotter.Tests
{
    // Probes go to 127.0.0.1 only; the unanswered one goes to 127.0.0.1 in a network namespace of its own that ignores echoes.
    public class PacketEngineTests
    {
        private static PacketInformation Probe(ushort hop, IPAddress target = null) =>
            new PacketInformation(null, DateTime.UtcNow, target ?? IPAddress.Loopback, null, hop, 64,
                TimeSpan.FromMilliseconds(1500), TimeSpan.Zero, 0, null, false, null);

        private static PacketInformation SendAndWait(PacketEngine engine, PacketInformation probe)
        {
            var completed = new TaskCompletionSource<PacketInformation>();
            engine.PacketCompleted += (sender, packet) => completed.TrySetResult(packet);
            engine.SendPackets(probe);
            Assert.True(completed.Task.Wait(TimeSpan.FromSeconds(10)), "no result reported");
            engine.Stop();
            return completed.Task.Result;
        }

        [Theory]
        [InlineData(64)]
        [InlineData(1)]
        public void EchoToLoopbackIsAnsweredWithALatency(int hop)
        {
            var engine = new PacketEngine();
            engine.Start();

            var result = SendAndWait(engine, Probe((ushort)hop));

            Assert.False(result.IsTimeout);
            Assert.Equal(IPAddress.Loopback, result.ReplyAddress);
            Assert.InRange(result.Latency, 0f, 1500f);
        }

        // A UDP probe that cannot be sent (to the broadcast address) is reported as timed out; the probe after it is sent.
        [Fact]
        public void UdpProbeThatCannotBeSentTimesOutAndTheNextIsSent()
        {
            var generator = new e.UnixUdpPacketGen();
            generator.Start();
            var completed = new ConcurrentDictionary<IPAddress, PacketInformation>();
            var both = new CountdownEvent(2);
            generator.PacketCompleted += (sender, packet) => { completed[packet.TargetAddress] = packet; both.Signal(); };

            generator.SendPackets(Probe(64, IPAddress.Broadcast), Probe(64));

            Assert.True(both.Wait(TimeSpan.FromSeconds(10)), "no result reported");
            generator.Stop();
            Assert.True(completed[IPAddress.Broadcast].IsTimeout);
            Assert.Equal(IPAddress.Loopback, completed[IPAddress.Loopback].ReplyAddress);
        }

        [DllImport("libc", SetLastError = true)]
        internal static extern int setns(int fd, int nstype);

        internal static void Run(string file, string arguments)
        {
            using var process = Process.Start(new ProcessStartInfo(file, arguments));
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }

        // Runs start on this thread in the namespace, then returns the thread to its own: a packet engine's threads, and the
        // sockets they open, belong to the namespace of the thread that starts it.
        internal static void InNamespace(string ns, Action start)
        {
            using (var home = File.OpenHandle("/proc/thread-self/ns/net"))
            using (var probeNs = File.OpenHandle("/run/netns/" + ns))
            {
                Assert.Equal(0, setns((int)probeNs.DangerousGetHandle(), 0x40000000));
                try { start(); }
                finally { Assert.Equal(0, setns((int)home.DangerousGetHandle(), 0x40000000)); }
            }
        }

        [Fact]
        public void ProbeWithoutAnswerIsReportedAsTimeout()
        {
            var ns = "pp-probe-" + Environment.ProcessId;
            Run("ip", $"netns add {ns}");
            try
            {
                Run("ip", $"-n {ns} link set lo up");
                Run("ip", $"netns exec {ns} sysctl -qw net.ipv4.icmp_echo_ignore_all=1");

                var engine = new PacketEngine();
                InNamespace(ns, engine.Start);

                var result = SendAndWait(engine, Probe(64));

                Assert.True(result.IsTimeout);
                Assert.Null(result.ReplyAddress);
                Assert.True(result.Latency < 0);
            }
            finally
            {
                Run("ip", $"netns del {ns}");
            }
        }
    }
}
