using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlertClient;
using DeviceDiscovery;
using IcmpSockets;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using SelfHostedWebAPI.Services;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;
using SharedWebAPI.Controllers;
using SharedWebAPI.Models;
using Xunit;

namespace PingPlotter.Tests
{
    // The web interface's API on the engine, through its controllers: a target traced from the engine's machine.
    public class WebDataServiceTests : IDisposable
    {
        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pp-webdata-" + Guid.NewGuid().ToString("N"));
        private readonly IPingServer _server;

        public WebDataServiceTests()
        {
            Directory.CreateDirectory(_dataDirectory);
            Settings = new SettingStorage(_dataDirectory, (path, throwIfNotFound) => null);
            Settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Standard);
            Settings.GetServerConfiguration().Engine.Timeout = TimeSpan.FromSeconds(1);
            _server = new CloudConnectHost(null, Settings, null, _dataDirectory);
        }

        private SettingStorage Settings { get; }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dataDirectory, true);
        }

        [Fact]
        public async Task TargetRowsBucketsSummaryCommentAndPp2ThroughTheApi()
        {
            var licenseService = new LicenseService(Fake.Create<IStateHolder>(new System.Collections.Generic.Dictionary<string, Func<object[], object>>()));
            var connection = await ServerConnection.Create(null, _server, licenseService, null, null);
            var broadcaster = new SelfHostedEventBroadcastingService(null);
            var pingServerService = new SelfHostedPingServerService(connection, Settings, new ExceptionHandlerService(ex => { }), broadcaster);
            var dataService = new SelfHostedDataService(pingServerService, broadcaster, new ServiceCollection().BuildServiceProvider(),
                new HttpContextAccessor { HttpContext = new DefaultHttpContext() }, new DefaultServiceBinding(), NullLogger<SelfHostedDataService>.Instance, null);
            var commands = new CommandController(dataService);
            var data = new DataController(dataService);

            DateTime start = DateTime.UtcNow;
            string id = await commands.NewTarget("127.0.0.1", null, 200, null);
            TraceGraphRowsDTO grid = null;
            for (int i = 0; i < 100 && (grid?.Rows.FirstOrDefault()?.TotalCount ?? 0) < 3; i++)
            {
                await Task.Delay(100);
                grid = await data.TraceGraphRows(new[] { new IRowUpdateRequest { Start = start, End = DateTime.UtcNow } }, new string[0], ListType.Target, id);
            }
            TraceGraphRowDTO row = grid.Rows.Last();
            Assert.True(row.TotalCount >= 3, "no traces");
            Assert.Equal(id, grid.UniqueID);
            Assert.IsType<TargetDetailsDTO>(grid.Details);

            DataPointBucketResult buckets = await data.DataPointBuckets(row.UniqueID, start, DateTime.UtcNow, 1, false);
            Assert.Contains(buckets.Points, point => point.LatencyCount > 0);

            SummaryDTO summary = await commands.NewSummary("Local", null);
            await commands.AddHostToSummary(row.UniqueID, summary.UniqueID);
            Assert.Equal(1, (await commands.GetSummaries()).Single(s => s.UniqueID == summary.UniqueID).TargetCount);
            TraceGraphRowsDTO summaryGrid = await data.TraceGraphRows(new[] { new IRowUpdateRequest { Start = start, End = DateTime.UtcNow } }, new string[0], ListType.Summary, summary.UniqueID);
            Assert.Equal(row.UniqueID, summaryGrid.Rows.Single().UniqueID);

            CommentDTO comment = await commands.CreateComment(new CommentDTO { SessionWebId = id, Text = "Checked the cable", When = DateTime.UtcNow });
            Assert.Contains(await commands.GetComments(id, start.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1)), c => c.Id == comment.Id && c.Text == "Checked the cable");

            await commands.StopTrace(id);
            var file = (FileContentResult)await data.DownloadPP2File(id, null, null, null);
            string imported;
            using (var stream = new MemoryStream(file.FileContents))
                imported = (string)JObject.Parse(await data.ImportPP2File(null, new FormFile(stream, 0, stream.Length, "file", file.FileDownloadName)))["SessionId"];
            ICollector copy = await dataService.GetCollectorBySessionId(imported.Split("_h_")[0]);
            Assert.Equal((await dataService.GetCollectorBySessionId(id)).OriginalTarget, copy.OriginalTarget);

            // closing one of the two targets leaves the other alone in All Targets and in the summary
            await commands.AddHostToSummary(imported, summary.UniqueID);
            Assert.True(await commands.Close(imported));
            Assert.All(await commands.GetSummaries(), s => Assert.Equal(1, s.TargetCount));

            Assert.NotNull(await new SessionsController(dataService).GetSessionsList());
        }
    }
}
