using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AlertClient;
using ErrorReporting;
using IcmpSockets;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
    // The collector traces 127.0.0.1 only.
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

        [Fact]
        public void LoopbackIsARouteOfOneHopWithLatenciesUntilPaused()
        {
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
