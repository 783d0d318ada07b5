using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AlertClient;
using DeviceDiscovery;
using ErrorReporting;
using IcmpSockets;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
    // The collector traces 127.0.0.1, and a target two hops away in network namespaces of the test's own.
    [Collection("App")]
    public class CollectorTests : IDisposable
    {
        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pp-collector-" + Guid.NewGuid().ToString("N"));
        private readonly SettingStorage _settings;

        public CollectorTests()
        {
            Directory.CreateDirectory(_dataDirectory);
            _settings = new SettingStorage(_dataDirectory, (path, throwIfNotFound) => null);
            _settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Standard);
            _settings.GetServerConfiguration().Engine.Timeout = TimeSpan.FromSeconds(1);
        }

        public void Dispose()
        {
            Directory.Delete(_dataDirectory, true);
        }

        private ICollector Collector(string target)
        {
            var collector = new CallSession(null, _settings);
            collector.SetTargetDescription(target, null, null);
            collector.SetTraceInterval(TimeSpan.FromMilliseconds(200));
            return collector;
        }

        private static int Sent(ICollector collector, out IRouteHostStats stats)
        {
            var definitions = new StatDefinitionList(HostStatDef.All);
            stats = collector.GetTraceStats(DateTime.MinValue, DateTime.UtcNow.AddMinutes(1), definitions.GetDefinitionNames());
            stats.SetStatDefs(definitions);
            return stats.Stats.Length == 0 ? 0 : definitions.Sent.GetValue(stats.Stats[0]);
        }

        // The probes carry the string cargo chosen, here one that has no text yet.
        [Fact]
        public void LoopbackIsARouteOfOneHopWithLatenciesUntilPaused()
        {
            _settings.GetServerConfiguration().Engine.AdvCargo = AdvancedCargo.String;
            var collector = Collector("127.0.0.1");
            var traces = new SemaphoreSlim(0);
            collector.TraceCompleteEvent += args => traces.Release();

            Assert.Equal(CollectorStatus.Running, collector.Start());
            for (int i = 0; i < 3; i++)
                Assert.True(traces.Wait(TimeSpan.FromSeconds(10)), "no trace completed");

            Assert.True(Sent(collector, out var stats) >= 3);
            Assert.Equal(IPAddress.Loopback, collector.TargetHost.IPAddress);
            Assert.Equal(new[] { collector.TargetHost.HostID }, stats.RouteHosts);
            var definitions = new StatDefinitionList(HostStatDef.All);
            Assert.Equal(0, definitions.Lost.GetValue(stats.Stats[0]));
            Assert.InRange(definitions.AverageLatency.GetValue(stats.Stats[0]), 0f, 1000f);

            Assert.Equal(CollectorStatus.Paused, collector.Pause());
            Thread.Sleep(1500);
            int sent = Sent(collector, out _);
            Thread.Sleep(1000);
            Assert.Equal(sent, Sent(collector, out _));
            collector.Close(false);
        }

        private static void Ip(string arguments) => PacketEngineTests.Run("ip", arguments);

        // The packets a rule of the namespace's iptables chain has matched.
        private static long Matched(string ns, string chain, int rule)
        {
            using var process = Process.Start(new ProcessStartInfo("ip", $"netns exec {ns} iptables -L {chain} -v -x -n") { RedirectStandardOutput = true });
            string[] lines = process.StandardOutput.ReadToEnd().Split('\n');
            process.WaitForExit();
            return long.Parse(lines[1 + rule].Split(' ', StringSplitOptions.RemoveEmptyEntries)[0]);
        }

        // The target (10.73.2.2) is two hops away: the tracer's namespace, a router's forwarding, the target's. Once the route is
        // known the target drops every second answer and the router every third; then the target's address moves onto the
        // router (the route gets shorter) and back (longer).
        [Fact]
        public void ATargetLosingAnswersKeepsItsRouteAndARouteThatChangesIsFound()
        {
            string tracer = "pp-tracer-" + Environment.ProcessId, router = "pp-router-" + Environment.ProcessId, target = "pp-target-" + Environment.ProcessId;
            foreach (string ns in new[] { tracer, router, target })
                Ip($"netns add {ns}");
            try
            {
                Ip($"link add p0 netns {tracer} type veth peer name r0 netns {router}");
                Ip($"link add r1 netns {router} type veth peer name t0 netns {target}");
                foreach ((string ns, string device, string address) in new[] { (tracer, "p0", "10.73.1.1/24"), (router, "r0", "10.73.1.2/24"), (router, "r1", "10.73.2.1/24"), (target, "t0", "10.73.2.2/24") })
                {
                    Ip($"-n {ns} addr add {address} dev {device}");
                    Ip($"-n {ns} link set {device} up");
                }
                Ip($"-n {tracer} route add default via 10.73.1.2");
                Ip($"-n {target} route add default via 10.73.2.1");
                Ip($"netns exec {router} sysctl -qw net.ipv4.ip_forward=1 net.ipv4.icmp_ratelimit=0");

                // ICMP as the engine service registers it: a packet engine of the collector's own
                var icmp = new PacketGenInfo { ID = "ICMP in " + tracer, CreateGenerator = info => new PacketEngine(), CreateSettings = info => new PacketEngineSettings() };
                HubConfiguration.PacketGenInfoList = new List<PacketGenInfo>(HubConfiguration.PacketGenInfoList) { icmp };
                _settings.GetServerConfiguration().Engine.PingTypeID = icmp.ID;
                var collector = Collector("10.73.2.2");
                var routes = new BlockingCollection<int[]>();
                collector.TraceCompleteEvent += args => routes.Add(args.RouteHosts);
                int[] NextRoute() { Assert.True(routes.TryTake(out int[] next, TimeSpan.FromSeconds(10)), "no trace completed"); return next; }

                PacketEngineTests.InNamespace(tracer, () => collector.Start());
                int[] route = NextRoute();
                int targetID = collector.TargetHost.HostID;
                Assert.Equal(new[] { IPAddress.Parse("10.73.1.2"), IPAddress.Parse("10.73.2.2") }, route.Select(id => collector.GetHost(id).IPAddress));

                Ip($"netns exec {target} iptables -A OUTPUT -p icmp --icmp-type echo-reply -m statistic --mode nth --every 2 --packet 0 -j DROP");
                Ip($"netns exec {target} iptables -A INPUT -p icmp --icmp-type echo-request");
                Ip($"netns exec {router} iptables -A OUTPUT -p icmp --icmp-type time-exceeded -m statistic --mode nth --every 3 --packet 0 -j DROP");
                for (int i = 0; i < 15; i++)
                    Assert.Equal(route, NextRoute());
                // the drops end before the collector pauses, so that every trace with a dropped answer completes
                Ip($"netns exec {target} iptables -I OUTPUT -j ACCEPT");
                Ip($"netns exec {router} iptables -I OUTPUT -j ACCEPT");
                for (int i = 0; i < 8; i++)
                    Assert.Equal(route, NextRoute());
                collector.Pause();
                while (routes.TryTake(out int[] late, TimeSpan.FromSeconds(1.5)))
                    Assert.Equal(route, late);

                int sent = Sent(collector, out IRouteHostStats stats);
                var definitions = new StatDefinitionList(HostStatDef.All);
                Assert.Equal(route, stats.RouteHosts);
                Assert.Equal((Matched(router, "OUTPUT", 2), Matched(target, "OUTPUT", 2)), (definitions.Lost.GetValue(stats.Stats[0]), definitions.Lost.GetValue(stats.Stats[1])));
                Assert.InRange(Matched(target, "INPUT", 1), 15, sent);

                Ip($"netns exec {target} iptables -F");
                Ip($"netns exec {router} iptables -F");
                Ip($"-n {router} addr add 10.73.2.2/32 dev lo");
                PacketEngineTests.InNamespace(tracer, () => collector.Start());
                Assert.True(Enumerable.Range(0, 20).Any(i => NextRoute().SequenceEqual(new[] { targetID })), "the shorter route was not found");
                Ip($"-n {router} addr del 10.73.2.2/32 dev lo");
                Assert.True(Enumerable.Range(0, 20).Any(i => NextRoute().SequenceEqual(route)), "the longer route was not found");
                collector.Close(false);
            }
            finally
            {
                foreach (string ns in new[] { tracer, router, target })
                    Ip($"netns del {ns}");
            }
        }

        [Fact]
        public void AddedCommentIsReadBack()
        {
            var collector = Collector("127.0.0.1");
            var date = DateTime.UtcNow;

            collector.UpdateComment(new Comment(date, "router replaced"), CommentAction.Create);

            Assert.Equal("router replaced", Assert.Single(collector.GetComments()).Text);
            Assert.Equal(date, collector.GetComment(date.AddSeconds(30), 1).Date);
        }

        [Fact]
        public void UnresolvableTargetReportsItsError()
        {
            var collector = Collector("no-such-host.invalid");
            var notice = new TaskCompletionSource<string>();
            var paused = new TaskCompletionSource<bool>();
            collector.UINotice += message => notice.TrySetResult(message);
            collector.StatusChanged += args => { if (args.NewStatus == CollectorStatus.Paused) paused.TrySetResult(true); };

            collector.Start();

            Assert.True(notice.Task.Wait(TimeSpan.FromSeconds(30)), "no error reported");
            Assert.Contains("no-such-host.invalid", notice.Task.Result);
            Assert.True(paused.Task.Wait(TimeSpan.FromSeconds(5)), "the collector kept running");
            Assert.Null(collector.TargetHost);
        }
    }
}
