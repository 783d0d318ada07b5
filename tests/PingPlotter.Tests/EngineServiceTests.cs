using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ErrorReporting;
using MetaUI;
using Newtonsoft.Json.Linq;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
    // The program started as the engine service (--localservicemode, its own data folder), reached over remoting as the
    // app reaches it; it traces 127.0.0.1 only.
    [Collection("App")]
    public class EngineServiceTests
    {
        // Starts the service in a data folder of its own, connects to it as a second process does (README), runs the test
        // and stops the service with SIGTERM.
        static async Task WithServiceAsync(Func<BasicTcpClient, string, Task> test)
        {
            string dataDirectory = Path.Combine(Path.GetTempPath(), "pp-service-" + Guid.NewGuid().ToString("N"));
            using (Process service = StartService(dataDirectory))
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
                    await test(client, dataDirectory);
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

        static Process StartService(string dataDirectory)
        {
            Directory.CreateDirectory(dataDirectory);
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { typeof(AlertClient.CloudConnectHost).Assembly.Location, "--localservicemode", "--appdata", dataDirectory })
                start.ArgumentList.Add(arg);
            return Process.Start(start);
        }

        // A service that cannot listen on its port (taken by another program) ends with the error instead of waiting for ever.
        [Fact]
        public void AServiceWhosePortIsTakenEnds()
        {
            var listener = new TcpListener(IPAddress.Loopback, AppUi.ServiceHost.LocalServicePort);
            listener.Start();
            string dataDirectory = Path.Combine(Path.GetTempPath(), "pp-service-" + Guid.NewGuid().ToString("N"));
            using (Process service = StartService(dataDirectory))
            {
                try
                {
                    Assert.True(service.WaitForExit(30000), "the service did not end");
                    Assert.NotEqual(0, service.ExitCode);
                }
                finally
                {
                    listener.Stop();
                    if (!service.HasExited)
                        service.Kill();
                    Directory.Delete(dataDirectory, true);
                }
            }
        }

        static JObject ReadPp2(byte[] data)
        {
            using (var zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var reader = new StreamReader(zip))
                return JObject.Parse(reader.ReadToEnd());
        }

        [Fact]
        public async Task ServiceTracesForAClientAndStopsWhenTerminated()
        {
            await WithServiceAsync(async (client, dataDirectory) =>
            {
                var engine = new e.eI(client.GetSingletonServiceIDByName("IPingServer"), client);

                string id = engine.CreateNewTrace("127.0.0.1", null, null, null, TimeSpan.FromMilliseconds(200), null, true);
                JObject file = null;
                for (int i = 0; i < 50 && !(file?["Samples"] is JArray samples && samples.Count >= 3); i++)
                {
                    await Task.Delay(200);
                    file = ReadPp2(await engine.SavePP2(id, default(DateTime), default(DateTime), -1, LicenseStatusMode.Free));
                }
                int target = file.Value<int>("TargetHostID");
                Assert.Equal("127.0.0.1", file["Hosts"].Single(h => h.Value<int>("ID") == target).Value<string>("IP"));
                Assert.True(file["Samples"].Count() >= 3);
                Assert.All(file["Samples"], s => Assert.True(s["Latencies"].Last().Value<float>() >= 0));
                // an engine's error reaches the client as the engine threw it
                Assert.Equal("There is no stored session none.", Assert.Throws<InvalidOperationException>(() => engine.LoadSession("none")).Message);
            });
        }

        // A .pp2 file opens over the service as the app opens it (Controls.CollectorLoader): its progress followed on the
        // service's progress info, then the loaded collector found by its ID.
        [Fact]
        public async Task APp2FileOpensOverTheServiceWithItsProgress()
        {
            await WithServiceAsync(async (client, dataDirectory) =>
            {
                var engine = new e.eI(client.GetSingletonServiceIDByName("IPingServer"), client);
                string id = engine.CreateNewTrace("127.0.0.1", null, null, null, TimeSpan.FromMilliseconds(200), null, true);
                await Task.Delay(1500);
                byte[] file = await engine.SavePP2(id, default(DateTime), default(DateTime), -1, LicenseStatusMode.Free);

                IProgressInfo progress = engine.CreateProgressInfo();
                var done = new TaskCompletionSource<float>(TaskCreationOptions.RunContinuationsAsynchronously);
                progress.ProgressChanged += args => { if (args.ProgressPercent >= 100) done.TrySetResult(args.ProgressPercent); };
                ICollector collector = engine.GetCollectorByID(engine.LoadPP2(file, progress.LoaderID, 1000, false, null, null));

                Assert.Equal(100, await done.Task.WaitAsync(TimeSpan.FromSeconds(30)));
                Assert.Equal("127.0.0.1", collector.GetTargetHost().IPAddress.ToString());
                Assert.Equal(ReadPp2(file)["Samples"].Count(), ReadPp2(await engine.SavePP2(collector.CollectorID, default(DateTime), default(DateTime), -1, LicenseStatusMode.Free))["Samples"].Count());
            });
        }

        // The service hands out its collectors and summaries as references the client builds proxies from: calls and
        // events go to the service's own objects.
        [Fact]
        public async Task CollectorsAndSummariesReachTheClientAsRemoteObjects()
        {
            await WithServiceAsync(async (client, dataDirectory) =>
            {
                var engine = new e.eI(client.GetSingletonServiceIDByName("IPingServer"), client);
                string id = engine.CreateNewTrace("127.0.0.1", null, null, null, TimeSpan.FromMilliseconds(200), null, true);
                ICollector collector = await engine.GetCollectorByIDAsync(id).WaitAsync(TimeSpan.FromSeconds(30));
                var hop = new TaskCompletionSource<ITraceEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
                collector.TraceHopEvent += args => hop.TrySetResult(args);

                Assert.Equal(id, (await hop.Task.WaitAsync(TimeSpan.FromSeconds(30))).CollectorId);
                Assert.Equal("127.0.0.1", collector.GetHosts(collector.GetHostIDs()).Single().IPAddress.ToString());
                Assert.Equal(CollectorStatus.Paused, collector.Pause());
                Assert.Equal(CollectorStatus.Paused, engine.GetCollectorByID(id).GetStatus());

                ISummary summary = engine.CreateNewSummary("loopback");
                var changed = new TaskCompletionSource<ISummaryChangedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
                summary.SummaryChanged += args => changed.TrySetResult(args);
                summary.AddHost(id, collector.GetTargetHost().HostID);
                Assert.Equal(id, engine.FindSummaryByUniqueID(summary.UniqueID).Hosts.Single().CollectorID);
                Assert.Equal(summary.UniqueID, (await changed.Task.WaitAsync(TimeSpan.FromSeconds(30))).Summary.UniqueID);
            });
        }

        // Object-typed setting values (MetaSetting.Value), a server configuration's Engine part and alert JObject data cross.
        [Fact]
        public async Task SettingsSavedAndAlertsMadeOverTheServiceAreKept()
        {
            await WithServiceAsync((client, dataDirectory) =>
            {
                var engine = new e.eI(client.GetSingletonServiceIDByName("IPingServer"), client);
                var alerts = new AlertClient.AlertSystemProxy(client.GetSingletonServiceIDByName("IAlertSystem"), client);

                MetaSettings settings = MetaSettings.Deserialize(engine.GetSettingMetaUI("Configurations").Settings);
                settings["Configurations"].Children[0]["Engine.TraceInterval"].SetValue(TimeSpan.FromSeconds(4));
                settings["Configurations"].Children[0]["Engine.MaxHops"].SetValue(20);
                engine.SaveMetaSettings(settings);
                alerts.SaveAlertConfigs(new[] { new AlertComponentConfigBundle { AlertConfig = new AlertConfig { Name = "Slow" },
                    ConditionConfig = new AlertConditionConfig { ConditionType = "LatencyOverTime", ConfigData = new JObject { ["PastSeconds"] = 10, ["LatencyThreshold"] = 100 } } } });

                var engineSettings = ((ServerConfiguration)engine.GetConfiguration(engine.GetDefaultConfigID())).Engine;
                Assert.Equal(TimeSpan.FromSeconds(4), engineSettings.TraceInterval);
                Assert.Equal(20, engineSettings.MaxHops);
                Assert.Equal("00:00:02.5000000", engine.GetNewServerConfig()["Engine.TraceInterval"].ValueStr);
                Assert.Equal(1, alerts.GetAlertConfigCount());
                Assert.Contains("\"LatencyThreshold\": 100", File.ReadAllText(Path.Combine(dataDirectory, "alerts.json")));
                return Task.CompletedTask;
            });
        }

        // A list of a contract the service only sends (IPacketGenInfo), a sub-class of a result (RouteStatResult) and the
        // statistics a StatsHolder holds cross.
        [Fact]
        public async Task PacketGeneratorsAndTraceStatisticsReachTheClient()
        {
            // a package of the user's own whose manifest is not JSON is left out; the service starts with the others
            string broken = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Packages", "broken")).FullName;
            File.WriteAllText(Path.Combine(broken, "manifest.json"), "{ not json");
            await WithServiceAsync(async (client, dataDirectory) =>
            {
                var engine = new e.eI(client.GetSingletonServiceIDByName("IPingServer"), client);
                string id = engine.CreateNewTrace("127.0.0.1", null, null, null, TimeSpan.FromMilliseconds(200), null, true);
                await Task.Delay(1500);

                Assert.Contains(engine.PacketGenerators(), generator => generator.Name == "ICMP");
                var definitions = new StatDefinitionList(engine.GetAllHostStatDefs());
                var result = Assert.IsType<RouteStatResult>(Assert.Single(engine.GetTraceStatsByWebRequests(
                    new IPingserverWebStatRequest[] { new PingserverWebStatRequest { ID = id, Start = DateTime.Now.AddMinutes(-1), End = DateTime.Now.AddMinutes(1) } },
                    definitions.GetDefinitionNames())));
                Assert.Equal(id, result.ID);
                Assert.True(definitions.Sent.GetValue(Assert.Single(result.Stats.Stats)) >= 3);
            });
        }

        // A key the licence server refused, applied as Professional or switched to it, leaves Free in force; the
        // refusal reaches the client.
        [Fact]
        public async Task UnacceptedLicenceAppliedInAnotherModeLeavesFreeInForce()
        {
            await WithServiceAsync(async (client, dataDirectory) =>
            {
                var licensing = new E.Ei(client.GetSingletonServiceIDByName("ILicenseService"), client);

                ILicense refused = await licensing.ValidateLicenseKey("abcd-1234-efgh", "user", "user@example.com", null);
                licensing.ApplyLicense(refused.LicenseID, LicenseStatusMode.Professional);
                licensing.ChangeEffectiveMode(LicenseStatusMode.Professional);

                Assert.True(refused.ExceptionBundle.IsExceptionType<IcmpSockets.ServerRejectedException>());
                Assert.True(licensing.GetCurrent().IsFreeMode());
                Assert.NotEqual(LicenseStatusMode.Professional, licensing.GetStoredEffectiveMode());
            });
        }
    }
}
