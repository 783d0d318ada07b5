using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using AlertClient;
using Archive;
using Caching;
using ErrorReporting;
using IcmpSockets;
using Newtonsoft.Json.Linq;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts.Conditions;
using Seldevel.Controller;
using Seldevel.Model;
using Xunit;

namespace PingPlotter.Tests
{
    /// <summary>An interface whose members named in Members answer; the others give their type's default.</summary>
    public class Fake : DispatchProxy
    {
        private Dictionary<string, Func<object[], object>> _members;

        public static T Create<T>(Dictionary<string, Func<object[], object>> members)
        {
            var fake = DispatchProxy.Create<T, Fake>();
            ((Fake)(object)fake)._members = members;
            return fake;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (_members.TryGetValue(method.Name, out var member))
                return member(args);
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    /// <summary>
    /// An alert "Slow" (latency over 100 ms or 10% loss in the last 10 seconds) on host 5 of a running collector whose
    /// traces, one each half second, the test makes up: their sample sets go into a collector's sample store, which the
    /// condition reads as on a running trace. One action; the alert system keeps its data in a folder of its own.
    /// </summary>
    public partial class AlertSystemTests : IDisposable
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        private static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(500);
        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pp-alerts-" + Guid.NewGuid().ToString("N"));
        private readonly IPingServer _pingServer;
        private readonly CallSession _samples = new CallSession(null, Fake.Create<Seldevel.Settings.ISettingStorage>(new Dictionary<string, Func<object[], object>> { ["GetServerConfiguration"] = a => new Seldevel.Settings.ServerConfiguration() }));
        private readonly CachedEntry _route = new CachedEntry { IsStable = true };
        private TraceEventNotifier _traceComplete;
        private int _traces;

        public AlertSystemTests()
        {
            _route.Hops[1] = new NetworkHost(5, "target.test", IPAddress.Loopback);
            _samples.SampleSet.SampleStore.Add(_route);
            var host = Fake.Create<IHost>(new Dictionary<string, Func<object[], object>>
            {
                ["get_HostID"] = a => 5,
                ["get_PreferredName"] = a => "target.test",
                ["get_FullDisplayName"] = a => "target.test (127.0.0.1)",
                ["get_IPAddress"] = a => IPAddress.Loopback
            });
            var collector = Fake.Create<ICollector>(new Dictionary<string, Func<object[], object>>
            {
                ["get_CollectorID"] = a => "c1",
                ["get_SessionID"] = a => "s1",
                ["get_TargetHost"] = a => host,
                ["GetHost"] = a => host,
                ["add_TraceCompleteEvent"] = a => _traceComplete = (TraceEventNotifier)a[0],
                ["GetTraceInterval"] = a => Interval,
                ["GetDataTemporals"] = a => _samples.GetDataTemporals(),
                ["GetDataPointBuckets"] = a => _samples.GetDataPointBuckets((int)a[0], (DateTime)a[1], (DateTime)a[2], (long)a[3], (bool)a[4], (bool)a[5])
            });
            _pingServer = Fake.Create<IPingServer>(new Dictionary<string, Func<object[], object>>
            {
                ["GetRunningCollectorsIDs"] = a => new[] { "c1" },
                ["GetCollectorByID"] = a => collector,
                ["GetCollectorIDBySessionID"] = a => "c1"
            });
        }

        public void Dispose()
        {
            Directory.Delete(_dataDirectory, true);
        }

        private AlertSystem StartAlert(Func<AlertAction> action, ConditionStateTrigger trigger, JObject actionSettings, Func<AlertCondition> condition = null, JObject conditionSettings = null)
        {
            var system = new AlertSystem(null, _pingServer, _dataDirectory);
            condition ??= () => new LatencyOverTimeCondition();
            var conditionType = condition().TypeID;
            system.AlertConditions.Add(conditionType, new AlertConditionType { ID = conditionType, Constructor = condition });
            var actionType = action().TypeID;
            system.AlertActions.Add(actionType, new AlertActionType { ID = actionType, Constructor = () => { var a = action(); a.ActionType = actionType; a.PingServer = _pingServer; a.AlertSystem = system; return a; } });
            system.SaveAlertConfigs(new[]
            {
                new AlertComponentConfigBundle
                {
                    AlertConfig = new AlertConfig { Name = "Slow" },
                    ConditionConfig = new AlertConditionConfig { ConditionType = conditionType, ConfigData = conditionSettings ?? new JObject { ["PastSeconds"] = 10, ["LatencyThreshold"] = 100, ["PacketLossThreshold"] = 10 } },
                    ActionConfigs = { new AlertActionConfig { ActionType = actionType, StateTrigger = trigger, ConfigData = actionSettings } }
                }
            });
            system.AddHostToAlert(1, "s1", 5);
            system.Start();
            return system;
        }

        // Traces in turn, each a sample set with the host's latency (FloatComparer.Loss: unanswered) taken when the trace started.
        private void Trace(params float[] latencies)
        {
            foreach (var latency in latencies)
                Complete(_traces++, latency);
        }

        private void Complete(int trace, float latency)
        {
            var started = T0 + Interval * trace;
            var sample = new TimedEntry(false, started, Interval, _route) { IsPinned = true };
            sample.Hosts[1] = latency;
            _samples.SampleSet.Timeline.TryInsert(sample);
            _traceComplete(new TraceEventData { CollectorId = "c1", HostID = 5, TraceDate = started, RouteHosts = new[] { 5 } });
        }

        private static float[] Repeat(float latency, int traces) => Enumerable.Repeat(latency, traces).ToArray();

        [Fact]
        public void LossConditionFiresOnceAndClearsOverAnOutage_LogToFileAppendsItsLines()
        {
            var logFile = Path.Combine(_dataDirectory, "alert-events.log");
            var system = StartAlert(() => new LogToFile(), ConditionStateTrigger.NotifyOnFailAndPass, new JObject { ["LogFile"] = logFile });

            // 15 s answered, 10 s unanswered, then answered for the alert's 10 s window: it clears within that window
            Trace(Repeat(20, 30));
            Trace(Repeat(FloatComparer.Loss, 20));
            Assert.Single(File.ReadAllLines(logFile));
            Trace(Repeat(20, 20));

            var lines = File.ReadAllLines(logFile);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("Slow\ttarget.test (127.0.0.1)\tfailing", lines[0]);
            Assert.EndsWith("Slow\ttarget.test (127.0.0.1)\tpassing", lines[1]);
            var log = system.GetAlertLogEntries().ToList();
            Assert.Equal(new[] { ConditionTriggeredState.FailChanged, ConditionTriggeredState.PassChanged }, log.Select(e => e.ConditionState));
            Assert.All(log, e => Assert.Equal("Logged to " + logFile, e.ActionDesc));
            Assert.Equal(2, new AlertSystem(null, _pingServer, _dataDirectory).GetAlertLogEntries().Count());
        }

        [Fact]
        public void TracesThatTimeOutAfterTheAnswersAreBackDoNotFlipTheState()
        {
            var system = StartAlert(() => new LogToFile(), ConditionStateTrigger.NotifyOnFailAndPass, new JObject { ["LogFile"] = Path.Combine(_dataDirectory, "alert-events.log") });

            // the outage's last 6 traces complete (time out) only when answered ones started after them have completed
            Trace(Repeat(20, 30));
            Trace(Repeat(FloatComparer.Loss, 14));
            _traces += 6;
            Trace(Repeat(20, 14));
            for (var late = 44; late < 50; late++)
            {
                Complete(late, FloatComparer.Loss);
                Trace(20);
            }

            Assert.Equal(new[] { ConditionTriggeredState.FailChanged, ConditionTriggeredState.PassChanged }, system.GetAlertLogEntries().Select(e => e.ConditionState));
        }

        [Fact]
        public void SampleCountConditionCountsTheNewestSamples()
        {
            var system = StartAlert(() => new LogToFile(), ConditionStateTrigger.NotifyOnFailAndPass, new JObject { ["LogFile"] = Path.Combine(_dataDirectory, "alert-events.log") },
                () => new LatencySampleCountCondition(), new JObject { ["SampleCount"] = 4, ["FailCount"] = 3, ["LatencyThreshold"] = 100 });
            ConditionTriggeredState[] States() => system.GetAlertLogEntries().Select(e => e.ConditionState).ToArray();

            // it fails at the third lost trace of the newest four, and passes at the second answered one
            Trace(Repeat(20, 10));
            Trace(Repeat(FloatComparer.Loss, 2));
            Assert.Empty(States());
            Trace(FloatComparer.Loss);
            Assert.Equal(new[] { ConditionTriggeredState.FailChanged }, States());
            Trace(Repeat(FloatComparer.Loss, 10));
            Trace(20);
            Assert.Single(States());
            Trace(20);
            Assert.Equal(new[] { ConditionTriggeredState.FailChanged, ConditionTriggeredState.PassChanged }, States());
            Trace(Repeat(20, 10));
            Assert.Equal(2, States().Length);
        }

        [Fact]
        public void ScriptedActionRunsItsScript()
        {
            var reports = new List<string>();
            var system = StartAlert(() =>
            {
                var action = new ScriptedAlertAction();
                action.Engine.SetValue("report", new Action<string>(reports.Add));
                action.Engine.Run("function onPerformAction(state, didChange) { report(renderTemplate('{{AlertName}} on {{Host.PreferredName}}') + ', changed: ' + didChange); }");
                return action;
            }, ConditionStateTrigger.NotifyOnFail, new JObject());

            Trace(20, 300);

            Assert.Equal(new[] { "Slow on target.test, changed: true" }, reports);
        }

        [Fact]
        public async Task WebRestCallPostsTheRenderedRequest()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var system = StartAlert(() => new WebRestCall(), ConditionStateTrigger.NotifyOnFail, new JObject
            {
                ["RestAddress"] = "http://127.0.0.1:" + port + "/alert?host={{Host.PreferredName}}",
                ["RestMethod"] = "POST",
                ["Body"] = "alert={{AlertName}}",
                ["RetrySeconds"] = 1
            });

            Trace(20, 300);

            var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(20));
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            Assert.Equal("POST", context.Request.HttpMethod);
            Assert.Equal("target.test", context.Request.QueryString["host"]);
            Assert.Equal("alert=Slow", body);
            Assert.Equal("Web request queued", system.GetAlertLogEntries().Single().ActionDesc);
            context.Response.StatusCode = 500;
            context.Response.Close();
            // the server's error is retried: the request comes again
            var retried = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(body, new StreamReader(retried.Request.InputStream).ReadToEnd());
            retried.Response.Close();
        }
    }
}
