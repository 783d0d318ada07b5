using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AlertClient;
using Annotations;
using Caching;
using ErrorReporting;
using Events;
using IcmpSockets;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
    // The trace window's view models over a collector of two hops (router.test, then target.test) with made-up sample
    // sets, one a second from T0 (-1: lost).
    public class TraceViewTests
    {
        private static readonly DateTime T0 = DateTime.UtcNow.AddMinutes(-30);
        private static readonly NetworkHost Router = new NetworkHost(3, "router.test", IPAddress.Parse("10.0.0.1"));
        private static readonly NetworkHost Target = new NetworkHost(5, "target.test", IPAddress.Loopback);

        private static CollectorSession TraceView(float[] router, float[] target)
        {
            var collector = new CallSession(null, Fake.Create<ISettingStorage>(new Dictionary<string, Func<object[], object>> { ["GetServerConfiguration"] = a => new ServerConfiguration() }));
            collector.Hosts.AddHostWithKnownID(Router);
            collector.Hosts.AddHostWithKnownID(Target);
            collector.Hosts.SetTargetHost(Target);
            var route = new CachedEntry { IsStable = true };
            route.Hops[1] = Router;
            route.Hops[2] = Target;
            collector.SampleSet.SampleStore.Add(route);
            for (int i = 0; i < target.Length; i++)
            {
                var set = new TimedEntry(i == 0, T0.AddSeconds(i), TimeSpan.FromSeconds(1), route) { IsPinned = true, Version = i + 1 };
                set.Hosts[1] = router[i];
                set.Hosts[2] = target[i];
                collector.SampleSet.Timeline.TryInsert(set);
            }
            var pingServer = Fake.Create<IPingServer>(new Dictionary<string, Func<object[], object>>
            {
                ["GetCollectorByID"] = a => collector,
                ["GetDefaultTraceInterval"] = a => TimeSpan.FromSeconds(1)
            });
            var licenseService = Fake.Create<ILicenseService>(new Dictionary<string, Func<object[], object>> { ["GetCurrent"] = a => Fake.Create<ILicense>(new Dictionary<string, Func<object[], object>>()) });
            var columns = GridVMFromGridType.Create(GridType.SingleTarget, LicenseStatusMode.Free, false, new StatDefinitionList(HostStatDef.All));
            var traceView = new CollectorSession(pingServer, licenseService, DisplaySettings.GetDefaults(), new GeneralSettings(), columns, (action, delay) => action());
            traceView.AttachCollector(collector, false);
            return traceView;
        }

        [Fact]
        public void TheGridShowsARowPerHopWithItsStatistics()
        {
            var traceView = TraceView(new float[] { 1, 2, 3, 2 }, new float[] { 10, 30, -1, 20 });
            traceView.Timer.Mode = TimeWindow.TimeWindowMode.Relative;

            traceView.GetViewModel().Refresh(traceView.Timer.ResolvedEnd);

            var columns = traceView.GetViewModel().HostSource;
            var rows = traceView.GetViewModel().GetHops().Select(hop => columns.Where(def => def.Visible).ToDictionary(def => def.Name, def => def.GetDisplayText(hop))).ToList();
            Assert.Equal(2, rows.Count);
            Assert.Equal(("1", "4", "10.0.0.1", "router.test", "2", "2", "0.0"), (rows[0]["Hop"], rows[0]["Count"], rows[0]["IP"], rows[0]["Name"], rows[0]["Avg"], rows[0]["Cur"], rows[0]["PL%"]));
            Assert.Equal(("2", "4", "127.0.0.1", "target.test", "20", "20", "25.0"), (rows[1]["Hop"], rows[1]["Count"], rows[1]["IP"], rows[1]["Name"], rows[1]["Avg"], rows[1]["Cur"], rows[1]["PL%"]));
            Assert.Equal("30", columns.GetByName("Max").GetDisplayText(traceView.GetViewModel().GetHops()[1]));
        }

        [Fact]
        public void TheTimeGraphBucketsTheZoomedRangeIntoItsColumns()
        {
            var traceView = TraceView(new float[8], new float[] { 10, 30, -1, 20, 25, -1, -1, 50 });
            var timeGraph = traceView.GetHostTraceInfo(Target);

            timeGraph.SetWindow(TimeSpan.FromSeconds(4));
            timeGraph.SetStartTime(T0.AddSeconds(8));
            timeGraph.SetResolution(4);
            timeGraph.PollBuckets(true, false);
            var columns = timeGraph.BuildRows().Where(column => column.IsActive).OrderBy(column => column.TotalCount).ToList();

            Assert.Equal(new[] { (0, 25f, 1, 0), (1, 0f, 0, 1), (2, 0f, 0, 1), (3, 50f, 1, 0) }, columns.Select(column => (column.TotalCount, column.MinLatency, column.SucceededCount2, column.FailedCount)));
            Assert.Equal(60f, timeGraph.GetLatency());
        }

        // A window that starts before the first sample set leaves the series' buckets as they were: drawn again, it is the same.
        [Fact]
        public void ATimeGraphStartingBeforeItsFirstSampleDrawsTheSameTwice()
        {
            var timeGraph = TraceView(new float[4], new float[] { 10, 30, 40, 20 }).GetHostTraceInfo(Target);
            timeGraph.SetWindow(TimeSpan.FromSeconds(8));
            timeGraph.SetStartTime(T0.AddSeconds(4));
            timeGraph.SetResolution(8);
            timeGraph.PollBuckets(true, false);

            var first = timeGraph.BuildRows().Where(column => column.IsActive).Select(column => (column.TotalCount, column.MinLatency)).ToList();
            Assert.Equal(first, timeGraph.BuildRows().Where(column => column.IsActive).Select(column => (column.TotalCount, column.MinLatency)).ToList());
        }

        [Fact]
        public void ACommentTypedAsTenMinutesAgoLandsInTheMiddleOfATwentyMinuteGraph()
        {
            var traceView = TraceView(new float[] { 1 }, new float[] { 10 });
            var timeGraph = traceView.GetHostTraceInfo(Target);
            timeGraph.SetWindow(TimeSpan.FromMinutes(20));
            timeGraph.SetStartTime(DateTime.UtcNow);
            timeGraph.SetResolution(100);

            var typed = new Chronic.Parser().Parse("10 minutes ago").Start.Value;
            traceView.GetCollector().UpdateComment(new Comment(typed.ToUniversalTime(), "router rebooted"), CommentAction.Create);

            var comment = Assert.Single(timeGraph.GetComments2());
            Assert.Equal("router rebooted", comment.Text);
            Assert.InRange(timeGraph.ComputeFraction(comment.Date), 49, 51);
        }
    }
}
