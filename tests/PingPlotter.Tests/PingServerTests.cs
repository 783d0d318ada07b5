using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AlertClient;
using App.Metrics;
using ErrorReporting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
    // The engine traces 127.0.0.1 only; no session storage.
    public class PingServerTests : IDisposable
    {
        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pp-engine-" + Guid.NewGuid().ToString("N"));
        private readonly IPingServer _server;

        public PingServerTests()
        {
            _server = Engine(_dataDirectory);
        }

        internal static IPingServer Engine(string dataDirectory, ISessionManager sessionStore = null)
        {
            Directory.CreateDirectory(dataDirectory);
            var settings = new SettingStorage(dataDirectory, (path, throwIfNotFound) => null);
            settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Standard);
            settings.GetServerConfiguration().Engine.Timeout = TimeSpan.FromSeconds(1);
            return new CloudConnectHost(null, settings, sessionStore, dataDirectory);
        }

        // A trace of 127.0.0.1 every 200 ms, paused after the number of traces.
        internal static ICollector TraceLoopback(IPingServer server, int traceCount)
        {
            ICollector collector = server.GetCollectorByID(server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, null, null, TimeSpan.FromMilliseconds(200), null, false));
            var traces = new SemaphoreSlim(0);
            collector.TraceCompleteEvent += args => traces.Release();
            collector.Start();
            for (int i = 0; i < traceCount; i++)
                Assert.True(traces.Wait(TimeSpan.FromSeconds(10)), "no trace completed");
            collector.Pause();
            return collector;
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dataDirectory, true);
        }

        internal static string Csv(IPingServer server, string collectorID)
        {
            using (var stream = new MemoryStream())
            {
                server.SaveCsv(collectorID, stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        [Fact]
        public async Task LoopbackTraceGoesIntoASummaryAndThroughAPp2FileAndCsv()
        {
            ICollector collector = TraceLoopback(_server, 3);
            string id = collector.CollectorID;

            int target = collector.TargetHost.HostID;
            var stats = collector.GetTraceStats(DateTime.MinValue, DateTime.UtcNow.AddMinutes(1), new StatDefinitionList(HostStatDef.All).GetDefinitionNames());
            Assert.Equal(new[] { target }, stats.RouteHosts);
            Assert.Equal(IPAddress.Loopback, collector.GetHost(target).IPAddress);

            ISummary summary = _server.CreateNewSummary("Loopback");
            _server.AddHostToSummary(summary.UniqueID, id, target);
            _server.RenameSummary("Local", summary.UniqueID);
            ISummaryDetails details = _server.GetAllSummaryDetails().Single(d => d.UniqueID == summary.UniqueID);
            Assert.Equal("Local", details.Name);
            Assert.Equal((id, target), details.Hosts.Select(h => (h.CollectorID, h.HostID)).Single());
            _server.DeleteSummary(summary.UniqueID);
            Assert.Null(_server.FindSummaryByUniqueID(summary.UniqueID));

            byte[] file = await _server.SavePP2(id, default(DateTime), default(DateTime), -1, LicenseStatusMode.Standard);
            string loaded = _server.LoadPP2(file, null, -1, false, null, null);
            Assert.NotEqual(id, loaded);
            Assert.Equal("127.0.0.1", _server.GetCollectorByID(loaded).OriginalTarget);
            string csv = Csv(_server, id);
            Assert.True(csv.Split('\n').Length > 3, csv);
            Assert.Contains("127.0.0.1", csv);
            Assert.Equal(csv, Csv(_server, loaded));
        }
    }
}
