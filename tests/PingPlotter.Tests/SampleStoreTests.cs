using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using AlertClient;
using Annotations;
using App.Metrics;
using Archive;
using Caching;
using DataAccess;
using ErrorReporting;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace PingPlotter.Tests
{
    // A collector's sample store holding made-up sample sets of host 5, one a second from T0 (-1: lost).
    [Collection("App")]
    public class SampleStoreTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        private static readonly NetworkHost Host = new NetworkHost(5, "target.test", IPAddress.Loopback);

        private static CallSession Collector(params float[] latencies)
        {
            var collector = new CallSession(null, Fake.Create<ISettingStorage>(new Dictionary<string, Func<object[], object>> { ["GetServerConfiguration"] = a => new ServerConfiguration() }));
            var route = new CachedEntry { IsStable = true };
            route.Hops[1] = Host;
            collector.SampleSet.SampleStore.Add(route);
            for (int i = 0; i < latencies.Length; i++)
            {
                var set = new TimedEntry(i == 0, T0.AddSeconds(i), TimeSpan.FromSeconds(1), route) { IsPinned = true, Version = i + 1 };
                set.Hosts[1] = latencies[i];
                collector.SampleSet.Timeline.TryInsert(set);
            }
            return collector;
        }

        [Fact]
        public void SamplesFallIntoGraphBucketsWithLossMinAvgMaxAndJitter()
        {
            var collector = Collector(10, 30, -1, 20, 25, -1, -1, 50);

            var buckets = DataPointBucketing.GetBuckets(collector, collector.SampleSet, 5, T0, T0.AddSeconds(8), TimeSpan.FromSeconds(4).Ticks, true);

            var points = buckets.Points.OrderByDescending(p => p.UnitNumber).ToList();
            Assert.Equal(2, points.Count);
            Assert.Equal((1, 3, 10f, 30f, 20f, 20f, true), (points[0].LostPacketCount, points[0].LatencyCount, points[0].LatencyMinimum, points[0].LatencyMaximum, points[0].AverageLatency, points[0].Jitter, points[0].IsStartTrace));
            Assert.Equal((2, 2, 25f, 50f, 37.5f, 12.5f, false), (points[1].LostPacketCount, points[1].LatencyCount, points[1].LatencyMinimum, points[1].LatencyMaximum, points[1].AverageLatency, points[1].Jitter, points[1].IsStartTrace));
        }

        // A running trace of 127.0.0.1 whose sample sets are also stored: buckets of ranges that begin before, at and after
        // its first sample count each sample set once.
        [Fact]
        public void ARunningTracesStoredSampleSetsAreBucketedOnce()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pp-buckets-" + Guid.NewGuid().ToString("N"));
            using (var storage = Connections.Open(folder, e => throw e))
            using (var server = PingServerTests.Engine(folder, storage))
            {
                var collector = (CallSession)PingServerTests.TraceLoopback(server, 3);
                var samples = collector.SampleSet.Timeline.Values.ToList();
                foreach (var start in new[] { samples[0].Timestamp.AddSeconds(-1), samples[0].Timestamp, samples[0].Timestamp.AddMilliseconds(1) })
                {
                    var points = collector.GetDataPointBuckets(collector.GetTargetHost().HostID, start, DateTime.UtcNow, TimeSpan.FromMilliseconds(200).Ticks, false).Points;
                    Assert.Equal(samples.Select(set => (1, set.Hosts[1])), points.OrderByDescending(p => p.UnitNumber).Select(p => (p.LatencyCount, p.AverageLatency)));
                }
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SetsFetchedFromStorageJoinTheHeldOnesWithoutTheOverlap()
        {
            var collector = Collector(10, 20, 30, 40);
            var route = collector.SampleSet.SampleStore.Entries[0];
            // storage holds the three seconds before the first held set, and that set again
            collector.SetSessionPersistenceStore(Fake.Create<ICollectorSession>(new Dictionary<string, Func<object[], object>>
            {
                ["GetSamplesInRange"] = a => Enumerable.Range(-3, 4).Select(i => new TimedEntry(false, T0.AddSeconds(i), TimeSpan.FromSeconds(1), route)).ToList()
            }));

            var sets = DataPointBucketing.LoadSampleSets(collector, collector.SampleSet, 5, T0.AddSeconds(-3), T0.AddSeconds(4), 2, TimeSpan.FromSeconds(1).Ticks, out _, out _);

            Assert.Equal(Enumerable.Range(-3, 7).Select(i => T0.AddSeconds(i)), sets.Select(set => set.Timestamp));
        }

        [Fact]
        public void QualityScoreGoesGoodPoorGoodOverAnOutage()
        {
            var collector = Collector(Enumerable.Repeat(20f, 30).Concat(Enumerable.Repeat(-1f, 20)).Concat(Enumerable.Repeat(20f, 40)).ToArray());
            var definition = Fake.Create<IQualityDefPS>(new Dictionary<string, Func<object[], object>>
            {
                ["get_LatencyFactor"] = a => new QualityMetricFactorPS { Tolerance = 100, GoodMultiple = 0.1f, BadMultiple = 0.5f },
                ["get_PacketLossFactor"] = a => new QualityMetricFactorPS { Tolerance = 10, GoodMultiple = 2, BadMultiple = 4 },
                ["get_JitterFactor"] = a => new QualityMetricFactorPS { Tolerance = 30, GoodMultiple = 0.2f, BadMultiple = 0.5f },
                ["get_WarningScore"] = a => 70f,
                ["get_BadScore"] = a => 50f,
                ["get_SampleSizeMsec"] = a => 10000,
                ["get_DropoutSizeMsec"] = a => 10000
            });
            var expected = new[] { QualityCategoryPS.Good, QualityCategoryPS.Poor, QualityCategoryPS.Good };

            var tracker = new ObjectQualityTracker();
            tracker.SetDefinition(definition);
            var changes = new List<QualityCategoryPS>();
            tracker.AddCategoryChanged((EventHandler<QualityTracker<object>.CategoryChangedArgs>)((s, e) => changes.Add(e.Category)));
            tracker.ProcessSamples(T0.AddSeconds(100), collector.SampleSet.Timeline, Host);
            Assert.Equal(expected, changes);

            var transitions = new QualityTransitionTracker(definition);
            transitions.Evaluate(collector, collector.SampleSet, 5, T0, T0.AddSeconds(90));
            Assert.Equal(expected, transitions.ComputeScore.Select(t => t.Category));
        }

        [Fact]
        public void FreeModeKeepsTheLast1000SampleSets()
        {
            var collector = Collector(Enumerable.Repeat(10f, 1500).ToArray());
            var stop = new CancellationTokenSource();
            var watcher = new CollectorWatcher(stop, new AutoResetEvent(false), e => throw e, () => LicenseStatusMode.Free, () => new CallSession[0]);

            watcher.ProcessCollector(collector);
            stop.Cancel();

            Assert.Equal(1000, collector.SampleSet.Timeline.Count);
            Assert.Equal(T0.AddSeconds(500), collector.SampleSet.Timeline.Keys[0]);
            Assert.True(collector.SampleSet.Timeline.Values[0].IsDirty);
        }

        [Fact]
        public void WeightSettingsRoundTripThroughJson()
        {
            var weights = new WeightSettings();
            weights.SetGoodMinimum(80);
            weights.SetValueCurve(JitterCurve.Create(3, 0, 0, 0));

            var back = WeightSettings.FromJson(weights.Serialize());

            Assert.Equal(80, back.GetGoodMinimum());
            Assert.Equal(90f, back.GetValueCurve().Offset);
            Assert.Equal(0f, JitterCurve.Create(10.6f, 0, 0, 0).Scale); // a limit rounding to 11 wraps to the first curve point
        }
    }
}
