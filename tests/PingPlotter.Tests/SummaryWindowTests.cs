using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AppShell;
using Xunit;

namespace PingPlotter.Tests
{
    // The summary window as AppDelegate.CreateSummaryAsync makes it past its Pro check (summaries are Pro-only and the
    // unlicensed app is Free), on the engine the app runs in its own process.
    [Collection("App")]
    public class SummaryWindowTests
    {
        [Fact]
        public async Task ASummaryWithTwoTargetsShowsARowForEachWithLiveValues()
        {
            AppDelegate app = await AppUnderTest.Started;
            Seldevel.Model.ISummary summary = AppDelegate.PingServer().CreateNewSummary("two targets");
            Menus.SummaryWindowController window = null;
            app.InvokeOnMainThread(() => window = new Menus.SummaryWindowController(summary));
            await window.AddRowAsync(IPAddress.Parse("127.0.0.1"));
            await window.AddRowAsync(IPAddress.Parse("127.0.0.2"));

            Events.RouteHostEntry[] rows = null;
            for (int i = 0; i < 100 && !(rows?.Length == 2 && rows.All(row => row.Sent > 0)); i++)
            {
                await Task.Delay(100);
                app.InvokeOnMainThread(() => rows = window.GridTableView().Rows.Select(row => row.GetRowData()).ToArray());
            }
            Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, rows.Select(row => row.Address.ToString()));
            Assert.All(rows, row => Assert.True(row.Sent > 0 && !float.IsNaN(row.AverageLatency)));

            app.InvokeOnMainThread(window.Close);
            foreach (Seldevel.Model.ISummaryItem item in summary.Hosts)
                AppDelegate.PingServer().CloseCollector(item.CollectorID);
        }
    }
}
