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

        [Fact]
        public async Task ALoopbackTraceFillsTheGridAndItsPp2FileReopensWithTheSameRows()
        {
            AppDelegate app = await AppUnderTest.Started;

            var window = OnMain(app, () => new Menus.TraceWindowController());
            await OnMain(app, () => window.OpenTraceTargetAsync("127.0.0.1"));
            Assert.True(await WaitFor(() => window.GridTableView().Rows.Any()), "no grid rows");
            // the time graph's buckets, polled off the main thread as its worker polls them
            var timeGraph = window.ViewModel.GetHostTraceInfo(window.ViewModel.GetCollector().GetTargetHost());
            timeGraph.SetResolution(60);
            timeGraph.PollBuckets(true, false);
            Assert.Contains(timeGraph.BuildRows(), column => column.IsActive && column.SucceededCount2 > 0);
            window.ViewModel.PauseCollector();
            string[] rows = window.GridTableView().Rows.Select(r => r.GetRowData().Address.ToString()).ToArray();
            Assert.Contains("127.0.0.1", rows);

            string file = Path.Combine(Path.GetTempPath(), "pp-window-" + Guid.NewGuid().ToString("N") + ".pp2");
            using (var stream = File.Create(file))
                await window.ViewModel.ExportTraceDataAsync(stream);
            var reopened = OnMain(app, () => new Menus.TraceWindowController());
            app.InvokeOnMainThread(() => reopened.ShowFreeWareBanner(file));
            Assert.True(await WaitFor(() => reopened.GridTableView().Rows.Count == rows.Length), "the reopened file shows other rows");
            Assert.Equal(rows, reopened.GridTableView().Rows.Select(r => r.GetRowData().Address.ToString()).ToArray());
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
