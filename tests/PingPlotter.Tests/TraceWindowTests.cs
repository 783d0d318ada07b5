using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AppShell;
using Xunit;

namespace PingPlotter.Tests
{
    // The trace window as the app opens it (AppDelegate.OpenTraceWindow: new Menus.TraceWindowController()), on the engine the
    // app runs in its own process when no service answers (AppDelegate.StartLocalServerAsync).
    [Collection("App")]
    public class TraceWindowTests
    {
        private static async Task<bool> WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                await Task.Delay(100);
            return condition();
        }

        private static T OnMain<T>(AppDelegate app, Func<T> make)
        {
            T made = default;
            app.InvokeOnMainThread(() => made = make());
            return made;
        }

        // the time graph of the window's target: its buckets, polled off the main thread as its worker polls them, hold answers
        private static bool Fills(Menus.TraceWindowController window)
        {
            var timeGraph = window.ViewModel.GetHostTraceInfo(window.ViewModel.GetCollector().GetTargetHost());
            timeGraph.SetResolution(60);
            timeGraph.PollBuckets(true, false);
            return timeGraph.BuildRows().Any(column => column.IsActive && column.SucceededCount2 > 0);
        }

        // the window shows time graphs, each of its own collector
        private static bool OnlyItsGraphs(AppDelegate app, Menus.TraceWindowController window)
        {
            var collectors = OnMain(app, () => window.ViewModel2().GetTimeGraphs().Select(graph => graph.TimeGraphVM.GetCollector().CollectorID).ToArray());
            return collectors.Any() && collectors.All(id => id == window.ViewModel.GetCollectorId());
        }

        private static string[] Addresses(Menus.TraceWindowController window)
        {
            return window.GridTableView().Rows.Select(r => r.GetRowData().Address.ToString()).ToArray();
        }

        [Fact]
        public async Task ALoopbackTraceFillsTheGridAndItsPp2FileReopensWithTheSameRows()
        {
            AppDelegate app = await AppUnderTest.Started;

            var window = OnMain(app, () => new Menus.TraceWindowController());
            await OnMain(app, () => window.OpenTraceTargetAsync("127.0.0.1"));
            Assert.True(await WaitFor(() => window.GridTableView().Rows.Any()), "no grid rows");
            Assert.True(Fills(window), "the time graph is empty");
            Assert.True(await WaitFor(() => window.ViewModel.GetDataRange().End > window.ViewModel.GetDataRange().Start), "a second trace never came");
            window.ViewModel.PauseCollector();
            string[] rows = Addresses(window);
            Assert.Contains("127.0.0.1", rows);

            string file = Path.Combine(Path.GetTempPath(), "pp-window-" + Guid.NewGuid().ToString("N") + ".pp2");
            using (var stream = File.Create(file))
                await window.ViewModel.ExportTraceDataAsync(stream);
            var reopened = OnMain(app, () => new Menus.TraceWindowController());
            app.InvokeOnMainThread(() => reopened.ShowFreeWareBanner(file));
            Assert.True(await WaitFor(() => reopened.GridTableView().Rows.Count == rows.Length), "the reopened file shows other rows");
            Assert.Equal(rows, Addresses(reopened));

            // a new target typed into the same window, then the file loaded into it: the window shows the new collector's graphs alone
            await OnMain(app, () => window.OpenTraceTargetAsync("127.0.0.2"));
            Assert.True(await WaitFor(() => OnlyItsGraphs(app, window)), "the closed collector's time graph stays");
            Assert.True(await WaitFor(() => Addresses(window).SequenceEqual(new[] { "127.0.0.2" })), "no grid row of the new target");
            Assert.True(await WaitFor(() => Fills(window)), "the new target's time graph is empty");
            // a name that does not resolve: the window's sheet (not the exception window), and the trace goes on
            string tracing = window.ViewModel.GetCollectorId();
            await OnMain(app, () => window.OpenTraceTargetAsync("no-such-host.invalid"));
            Assert.Equal(tracing, window.ViewModel.GetCollectorId());
            Assert.Equal(Seldevel.Controller.CollectorStatus.Running, window.ViewModel.GetCollector().GetStatus());
            app.InvokeOnMainThread(() => window.ShowFreeWareBanner(file));
            Assert.True(await WaitFor(() => OnlyItsGraphs(app, window) && Addresses(window).SequenceEqual(rows)), "the typed target's time graph stays");
            Assert.True(await WaitFor(() => Fills(window)), "the loaded file's time graph is empty");
            File.Delete(file);

            // Free: New Trace Window with another window in front (the trial countdown) asks, then replaces the trace window there is
            Assert.NotNull(OnMain(app, () => AppDelegate.CreateTraceWindow()));
            var countdown = new AppKit.NSWindow(new CoreGraphics.CGRect(0, 0, 200, 100), AppKit.NSWindowStyle.Titled, AppKit.NSBackingStore.Buffered, false);
            app.InvokeOnMainThread(() => countdown.MakeKeyAndOrderFront(null));
            var replacing = OnMain(app, () => AppDelegate.CreateTraceWindow());
            Assert.Equal(new[] { replacing }, AppDelegate.OpenTraceWindows());
        }
    }
}
