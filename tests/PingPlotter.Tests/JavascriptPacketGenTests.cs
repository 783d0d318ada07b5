using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Seldevel.PacketGenerator;
using Xunit;

namespace PingPlotter.Tests
{
    public class JavascriptPacketGenTests
    {
        [Fact]
        public void TheScriptAnswersEachProbe()
        {
            var generator = new JavascriptPacketGen();
            generator.GetEngineJavascriptCode = () =>
                "function Main() { } function testPacket(p) { p.SetReplyAddress(p.TargetAddress); p.SetLatency(p.Hop * 2); PacketResponse(p); }";
            var results = new List<PacketInformation>();
            var done = new CountdownEvent(2);
            generator.PacketCompleted += (sender, packet) => { lock (results) results.Add(packet); done.Signal(); };
            // Start gives its caller's thread a synchronization context of its own, so it runs on a thread of its own
            var starter = new Thread(generator.Start);
            starter.Start();
            starter.Join();

            generator.SendPackets(Probe(1), Probe(2));

            Assert.True(done.Wait(TimeSpan.FromSeconds(10)), "no results reported");
            generator.Stop();
            results.Sort((a, b) => a.Hop.CompareTo(b.Hop));
            Assert.Equal(new[] { 2f, 4f }, results.ConvertAll(r => r.Latency));
            Assert.All(results, r => Assert.Equal(IPAddress.Loopback, r.ReplyAddress));
        }

        private static PacketInformation Probe(ushort hop) =>
            new PacketInformation(null, DateTime.UtcNow, IPAddress.Loopback, null, hop, 64, TimeSpan.FromSeconds(1), TimeSpan.Zero, 0, null, false, null);
    }
}
