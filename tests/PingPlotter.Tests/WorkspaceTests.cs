using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlertLog.Views;
using DataAccess;
using Newtonsoft.Json.Linq;
using PingPlotter.Mac;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.ViewModel;
using Xunit;

namespace PingPlotter.Tests
{
    // Two engines, each in a folder of its own, no session storage: the first traces 127.0.0.1 and exports, the second opens.
    [Collection("App")]
    public class WorkspaceTests : IDisposable
    {
        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pp-workspace-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_dataDirectory, true);
        }

        [Fact]
        public void ATracesLayoutIsRestoredAfterTheEngineIsStartedAgain()
        {
            string folder = Path.Combine(_dataDirectory, "engine"), sessionID;
            using (Connections storage = Connections.Open(folder, e => throw e))
            using (IPingServer server = PingServerTests.Engine(folder, storage))
            {
                sessionID = PingServerTests.TraceLoopback(server, 1).SessionID;
                LayoutPersistence.SaveWindowStates(server.GetRunningSquad(), new WindowStatesLayout { TraceWindows = new[] { new TraceWindowDetails { SessionID = sessionID } } });
            }

            using (Connections storage = Connections.Open(folder, e => throw e))
            using (IPingServer server = PingServerTests.Engine(folder, storage))
            {
                string restored = LayoutPersistence.FindWorkspaceForSquad(server.GetRunningSquad()).ReadWindowStates().TraceWindows.Single().SessionID;
                Assert.Equal(sessionID, restored);
                Assert.NotNull(server.GetCollectorIDBySessionID(restored));
            }
        }

        [Fact]
        public async Task AnExportedWorkspaceOpensAgainWithItsTraces()
        {
            string path = Path.Combine(_dataDirectory, "diagnostics.ppw");
            string csv;
            using (IPingServer server = PingServerTests.Engine(Path.Combine(_dataDirectory, "from")))
            {
                ICollector collector = PingServerTests.TraceLoopback(server, 2);
                csv = PingServerTests.Csv(server, collector.CollectorID);

                var layout = new WindowStatesLayout { TraceWindows = new[] { new TraceWindowDetails { SessionID = collector.SessionID, TimeGraphHostIDs = { collector.TargetHost.HostID } } } };
                var license = Fake.Create<ILicense>(new Dictionary<string, Func<object[], object>> { ["get_EffectiveMode"] = a => LicenseStatusMode.Standard });
                await ReportExporter.ExportAsync(server, new Squad { Description = "Loopback" }, JObject.FromObject(layout), path, license, CancellationToken.None);
            }

            using (IPingServer server = PingServerTests.Engine(Path.Combine(_dataDirectory, "to")))
            {
                WorkspaceSession session = await WorkspaceLoader.LoadAsync(server, path, false, e => throw e);
                WorkspaceLoadState state = await session.Loading.Value;

                ICollectorSessionData loaded = server.GetCollectorSessionData().Single();
                Assert.Equal("127.0.0.1", server.GetCollectorByID(loaded.CollectorID).OriginalTarget);
                Assert.Equal(csv, PingServerTests.Csv(server, loaded.CollectorID));
                WorkspaceWindow window = state.Layout.TraceWindows.Single();
                Assert.True(window.Details.IsVisible);
                Assert.Equal(loaded.SessionID, window.Source.Name);
                Assert.Equal(state.State.Layout.ToObject<WindowStatesLayout>().TraceWindows.Single().SessionID, loaded.SessionID);
            }
        }
    }
}
