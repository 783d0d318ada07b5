using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Archive;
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
    /// An alert "Slow" (latency over 100 ms in the last 10 seconds) on host 5 of a running collector whose
    /// traces the test makes up, with one action; the alert system keeps its data in a folder of its own.
    /// </summary>
    public partial class AlertSystemTests : IDisposable
    {
        private readonly string _dataDirectory = Path.Combine(Path.GetTempPath(), "pp-alerts-" + Guid.NewGuid().ToString("N"));
        private readonly IPingServer _pingServer;
        private TraceEventNotifier _traceComplete;
        private float _latency;

        public AlertSystemTests()
        {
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
                ["GetDataPointBuckets"] = a => new Eq(new List<IDataPointBucket> { new DataPointBucket { AverageLatency = _latency, LatencyCount = 1 } })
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

        private AlertSystem StartAlert(Func<AlertAction> action, ConditionStateTrigger trigger, JObject actionSettings)
        {
            var system = new AlertSystem(null, _pingServer, _dataDirectory);
            system.AlertConditions.Add("LatencyOverTime", new AlertConditionType { ID = "LatencyOverTime", Constructor = () => new LatencyOverTimeCondition() });
            var actionType = action().TypeID;
            system.AlertActions.Add(actionType, new AlertActionType { ID = actionType, Constructor = () => { var a = action(); a.ActionType = actionType; a.PingServer = _pingServer; a.AlertSystem = system; return a; } });
            system.SaveAlertConfigs(new[]
            {
                new AlertComponentConfigBundle
                {
                    AlertConfig = new AlertConfig { Name = "Slow" },
                    ConditionConfig = new AlertConditionConfig { ConditionType = "LatencyOverTime", ConfigData = new JObject { ["PastSeconds"] = 10, ["LatencyThreshold"] = 100 } },
                    ActionConfigs = { new AlertActionConfig { ActionType = actionType, StateTrigger = trigger, ConfigData = actionSettings } }
                }
            });
            system.AddHostToAlert(1, "s1", 5);
            system.Start();
            return system;
        }

        private void Trace(params float[] latencies)
        {
            foreach (var latency in latencies)
            {
                _latency = latency;
                _traceComplete(new TraceEventData { CollectorId = "c1", HostID = 5, TraceDate = DateTime.Now, RouteHosts = new[] { 5 } });
            }
        }

        [Fact]
        public void LatencyConditionFiresOnceAndClears_LogToFileAppendsItsLines()
        {
            var logFile = Path.Combine(_dataDirectory, "alert-events.log");
            var system = StartAlert(() => new LogToFile(), ConditionStateTrigger.NotifyOnFailAndPass, new JObject { ["LogFile"] = logFile });

            Trace(20, 300, 350, 300, 40, 30);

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

            Trace(300);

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
                ["Body"] = "alert={{AlertName}}"
            });

            Trace(300);

            var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(20));
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            context.Response.Close();
            Assert.Equal("POST", context.Request.HttpMethod);
            Assert.Equal("target.test", context.Request.QueryString["host"]);
            Assert.Equal("alert=Slow", body);
            Assert.Equal("Web request queued", system.GetAlertLogEntries().Single().ActionDesc);
        }
    }
}
