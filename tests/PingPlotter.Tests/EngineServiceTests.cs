using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Xunit;

namespace PingPlotter.Tests
{
    // The program started as the engine service (--localservicemode, its own data folder), reached over remoting as the
    // app reaches it; it traces 127.0.0.1 only.
    [Collection("App")]
    public class EngineServiceTests
    {
        // Starts the program as the engine service in a data folder of its own and hands the use the engine's proxy, as a
        // second process reaches it (ExceptionReporter.ConfigureRemoting as the program's start, the client's contracts).
        private static async Task WithServiceAsync(Func<e.eI, Task> use)
        {
            string dataDirectory = Path.Combine(Path.GetTempPath(), "pp-service-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDirectory);
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { typeof(AlertClient.CloudConnectHost).Assembly.Location, "--localservicemode", "--appdata", dataDirectory })
                start.ArgumentList.Add(arg);
            using (Process service = Process.Start(start))
            {
                try
                {
                    Ui.ExceptionReporter.ConfigureRemoting();
                    RemoteHelper.Init(ConstructType.ClientContext);
                    var client = new BasicTcpClient(new APIInfo("PingPlotterService", 1, 1));
                    for (DateTime until = DateTime.UtcNow.AddSeconds(60); ; await Task.Delay(300))
                    {
                        try
                        {
                            await client.Connect("127.0.0.1", AppUi.ServiceHost.LocalServicePort);
                            break;
                        }
                        catch (SocketException) when (DateTime.UtcNow < until && !service.HasExited)
                        {
                        }
                    }
                    await use(new e.eI(client.GetSingletonServiceIDByName("IPingServer"), client));
                    client.Dispose();
                }
                finally
                {
                    Process.Start("kill", "-TERM " + service.Id).WaitForExit();
                    Assert.True(service.WaitForExit(30000), "the service did not stop");
                    Directory.Delete(dataDirectory, true);
                }
            }
        }

        [Fact]
        public Task ServiceTracesForAClientAndStopsWhenTerminated()
        {
            return WithServiceAsync(async engine =>
            {
                string id = engine.CreateNewTrace("127.0.0.1", null, null, null, TimeSpan.FromMilliseconds(200), null, true);
                JObject file = null;
                for (int i = 0; i < 50 && !(file?["Samples"] is JArray samples && samples.Count >= 3); i++)
                {
                    await Task.Delay(200);
                    using (var zip = new GZipStream(new MemoryStream(await engine.SavePP2(id, default(DateTime), default(DateTime), -1, LicenseStatusMode.Free)), CompressionMode.Decompress))
                    using (var reader = new StreamReader(zip))
                        file = JObject.Parse(reader.ReadToEnd());
                }
                int target = file.Value<int>("TargetHostID");
                Assert.Equal("127.0.0.1", file["Hosts"].Single(h => h.Value<int>("ID") == target).Value<string>("IP"));
                Assert.True(file["Samples"].Count() >= 3);
                Assert.All(file["Samples"], s => Assert.True(s["Latencies"].Last().Value<float>() >= 0));
            });
        }

        // The service hands out its collectors and summaries as references the client builds proxies from: calls and
        // events go to the service's own objects.
        [Fact]
        public Task CollectorsAndSummariesReachTheClientAsRemoteObjects()
        {
            return WithServiceAsync(async engine =>
            {
                string id = engine.CreateNewTrace("127.0.0.1", null, null, null, TimeSpan.FromMilliseconds(200), null, true);
                ICollector collector = await engine.GetCollectorByIDAsync(id).WaitAsync(TimeSpan.FromSeconds(30));
                var hop = new TaskCompletionSource<ITraceEventArgs>();
                collector.TraceHopEvent += args => hop.TrySetResult(args);

                Assert.Equal(id, (await hop.Task.WaitAsync(TimeSpan.FromSeconds(30))).CollectorId);
                Assert.Equal("127.0.0.1", collector.GetHosts(collector.GetHostIDs()).Single().IPAddress.ToString());
                Assert.Equal(CollectorStatus.Paused, collector.Pause());
                Assert.Equal(CollectorStatus.Paused, engine.GetCollectorByID(id).GetStatus());

                ISummary summary = engine.CreateNewSummary("loopback");
                summary.AddHost(id, collector.GetTargetHost().HostID);
                Assert.Equal(id, engine.FindSummaryByUniqueID(summary.UniqueID).Hosts.Single().CollectorID);
            });
        }
    }
}
