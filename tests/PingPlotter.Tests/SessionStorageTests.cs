using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AlertClient;
using App.Metrics;
using Caching;
using DataAccess;
using ErrorReporting;
using IcmpSockets;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Utils;
using Xunit;

namespace PingPlotter.Tests
{
    // The session storage in a folder of its own, as the engine and its collectors use it (ISessionManager, ICollectorSession).
    [Collection("App")]
    public class SessionStorageTests : IDisposable
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "pp-storage-" + Guid.NewGuid().ToString("N"));
        private readonly List<Exception> errors = new List<Exception>();

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        // A session with a target, a two-hop route, five sample sets (a gap before the fourth) and a comment, saved and closed.
        private string SaveSession()
        {
            string id = Guid.NewGuid().ToString();
            using (Connections storage = Connections.Open(folder, errors.Add))
            {
                ICollectorSession session = storage.CreateSessionWithOptions(id, "target.test");
                var samples = new MonitoredSampleSet(null);
                var hosts = new Hosts(null);
                var target = new NetworkHost(2, "target.test", IPAddress.Parse("10.0.0.2"));
                var hop = new NetworkHost(1, "hop.test", IPAddress.Parse("10.0.0.1"));
                hosts.SetTargetHost(target);
                hosts.AddHostWithKnownID(hop);
                session.RecordEvent(target, samples, hosts);
                session.AssignHosts(hosts);
                var route = new CachedEntry { Hash = 77, FirstSeen = T0.ToUnixTime() };
                route.Hops[1] = hop;
                route.Hops[2] = target;
                session.RecordHop(route, samples, hosts);
                foreach (int second in new[] { 0, 1, 2, 10, 11 })
                {
                    var set = new TimedEntry(second == 10, T0.AddSeconds(second), TimeSpan.FromSeconds(1), route);
                    set.Hosts[1] = second;
                    set.Hosts[2] = second + 0.5f;
                    session.AddSample(set, samples, hosts);
                }
                session.ApplyFilter(new Comment(T0.AddSeconds(1), "modem restarted") { CommentID = 1 });
                session.Flush();
            }
            return id;
        }

        [Fact]
        public void HostsRoutesSampleSetsAndCommentsReadBackInANewStore()
        {
            string id = SaveSession();

            using (Connections storage = Connections.Open(folder, errors.Add))
            {
                var session = (SessionStore)storage.OpenSession(id, false);
                var samples = new MonitoredSampleSet(null);
                var hosts = new Hosts(null);
                session.TryAddHost(samples, hosts, false);
                session.ExportHops(samples, hosts, T0.AddMinutes(-1), T0.AddMinutes(1), 0, -1);
                session.LoadExceptions(samples, T0.AddMinutes(-1), T0.AddMinutes(1));

                Assert.Equal(("target.test", "10.0.0.2", 2), (hosts.TargetHost.HostName, hosts.TargetHost.IPAddress.ToString(), hosts.TargetHost.HostID));
                Assert.Equal("hop.test", hosts.GetHostByHostID(1).HostName);
                var sets = samples.Timeline.Values.ToList();
                Assert.Equal(new[] { 0d, 1, 2, 10, 11 }, sets.Select(set => (set.Timestamp - T0).TotalSeconds));
                Assert.Equal(new[] { false, false, false, true, false }, sets.Select(set => set.IsDirty));
                Assert.All(sets, set => Assert.Equal(new[] { (float)(set.Timestamp - T0).TotalSeconds, (float)(set.Timestamp - T0).TotalSeconds + 0.5f }, set.Hosts.Values));
                Assert.Equal((77L, T0.ToUnixTime()), (sets[0].Entry.Hash, sets[0].Entry.FirstSeen));
                Assert.Equal(new[] { 1, 2 }, sets[0].Entry.Hops.GetHostIDs());
                Assert.Equal((T0.AddSeconds(1), "modem restarted"), (samples.Comments.Single().Date, samples.Comments.Single().Text));
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void ARunningTracesSamplesAndCommentReadBackAfterTheEngineIsOpenedAgain()
        {
            string sessionID, csv;
            using (Connections storage = Connections.Open(folder, errors.Add))
            using (IPingServer server = PingServerTests.Engine(folder, storage))
            {
                ICollector collector = PingServerTests.TraceLoopback(server, 3);
                collector.UpdateComment(new Comment(DateTime.UtcNow, "modem restarted"), CommentAction.Create);
                sessionID = collector.SessionID;
                csv = PingServerTests.Csv(server, collector.CollectorID);
            }

            using (Connections storage = Connections.Open(folder, errors.Add))
            using (IPingServer server = PingServerTests.Engine(folder, storage))
            {
                Assert.Equal("127.0.0.1", server.GetStoredSessionSnapshot(sessionID).TargetIP.ToString());
                string loaded = server.LoadSession(sessionID);
                Assert.StartsWith(csv, PingServerTests.Csv(server, loaded));
                Assert.Equal("modem restarted", server.GetCollectorByID(loaded).GetComments().Single().Text);
            }
            Assert.Empty(errors);
        }

        // Closing a squad saves its sessions back; it is closed and opened twice (the second time with the sessions it read).
        // Another engine is refused the squad while the first runs it, and opens it once the first has left it.
        [Fact]
        public async Task AReopenedSquadKeepsItsSessionsAndItsSummarysHosts()
        {
            using (Connections storage = Connections.Open(folder, errors.Add))
            using (IPingServer server = PingServerTests.Engine(folder, storage))
            {
                ISummary summary = server.CreateNewSummary("Both");
                foreach (ICollector collector in new[] { PingServerTests.TraceLoopback(server, 1), PingServerTests.TraceLoopback(server, 1) })
                    server.AddHostToSummary(summary.UniqueID, collector.CollectorID, collector.TargetHost.HostID);
                string squad = server.GetRunningSquad().Guid.ToString();
                for (int i = 0; i < 2; i++)
                {
                    await server.StartNewSquad("other");
                    Assert.Equal(OpenSquadResultStatus.Success, (await server.OpenSquad(squad)).Status);
                }

                Assert.Equal(2, server.GetCollectorSessionData().Length);
                Assert.Equal(2, server.GetAllSummaryDetails().Single(s => s.Name == "Both").Hosts.Count);
                using (IPingServer second = PingServerTests.Engine(folder, storage))
                {
                    await Assert.ThrowsAsync<SessionAlreadyInUseException>(() => second.OpenSquad(squad));
                    await server.StartNewSquad("other");
                    Assert.Equal(OpenSquadResultStatus.Success, (await second.OpenSquad(squad)).Status);
                }
            }
            Assert.Empty(errors);
        }

        // A .pp2 file of a session whose route has three hops (hosts 2, 3 and the target 4) and three sample sets.
        private static byte[] ThreeHopFile()
        {
            var file = new JObject
            {
                ["Target"] = "target.test", ["TargetHostID"] = 4, ["TraceInterval"] = "00:00:01",
                ["Hosts"] = new JArray(Enumerable.Range(2, 3).Select(id => new JObject { ["ID"] = id, ["IP"] = "10.0.0." + id, ["Name"] = "host" + id + ".test" })),
                ["Routes"] = new JArray { new JArray(2, 3, 4) },
                ["Samples"] = new JArray(Enumerable.Range(0, 3).Select(i => new JObject { ["Time"] = T0.AddSeconds(i), ["Duration"] = "00:00:01", ["Route"] = 0, ["Latencies"] = new JArray(1f + i, 2f + i, 3f + i) }))
            };
            using (var buffer = new MemoryStream())
            {
                using (var zip = new GZipStream(buffer, CompressionMode.Compress, true))
                using (var writer = new StreamWriter(zip))
                    writer.Write(file.ToString());
                return buffer.ToArray();
            }
        }

        // Of a squad of three targets and a session of a three-hop route imported into it, the imported one is closed and a
        // target deleted while another squad runs; of the two left one is paused and one runs at a changed interval when the
        // engine stops. The closed one is reopened (twice) with its hops and sample sets and its interval changed.
        [Fact]
        public async Task ASquadComesBackAfterARestartWithoutItsClosedAndDeletedSessionsAndAsItsSessionsWere()
        {
            string running, paused, reopened, csv;
            using (Connections storage = Connections.Open(folder, errors.Add))
            using (IPingServer server = PingServerTests.Engine(folder, storage))
            {
                ICollector[] collectors = Enumerable.Range(0, 3).Select(i => PingServerTests.TraceLoopback(server, 1)).ToArray();
                ISummary summary = server.CreateNewSummary("All three");
                foreach (ICollector collector in collectors)
                    server.AddHostToSummary(summary.UniqueID, collector.CollectorID, collector.TargetHost.HostID);
                string imported = server.LoadPP2(ThreeHopFile(), null, -1, true, null, null, true);
                csv = PingServerTests.Csv(server, imported);
                (running, paused, reopened) = (collectors[0].SessionID, collectors[1].SessionID, server.GetCollectorByID(imported).SessionID);
                server.CloseCollector(imported);
                string squad = server.GetRunningSquad().Guid.ToString();
                await server.StartNewSquad("other");
                server.DeleteSession(collectors[2].SessionID);
                Assert.Equal(OpenSquadResultStatus.Success, (await server.OpenSquad(squad)).Status);
                ICollector restarted = await server.GetCollectorBySessionId(running);
                restarted.Start();
                restarted.SetTraceInterval(TimeSpan.FromMilliseconds(400));
                string loaded = server.LoadSession(reopened);
                Assert.Equal(csv, PingServerTests.Csv(server, loaded));
                server.GetCollectorByID(loaded).SetTraceInterval(TimeSpan.FromMilliseconds(300));
                server.LoadSession(reopened);
            }

            using (Connections storage = Connections.Open(folder, errors.Add))
            using (IPingServer server = PingServerTests.Engine(folder, storage))
            {
                var restored = server.GetCollectorSessionData().ToDictionary(data => data.SessionID, data => server.GetCollectorByID(data.CollectorID));
                Assert.Equal(new[] { running, paused, reopened }.OrderBy(id => id), restored.Keys.OrderBy(id => id));
                Assert.Equal(3, storage.SquadManager.GetSquadSessions(server.GetRunningSquad().DbID).Length);
                Assert.Equal((CollectorStatus.Running, 400d), (restored[running].GetStatus(), restored[running].GetTraceInterval().TotalMilliseconds));
                Assert.Equal((CollectorStatus.Paused, 200d), (restored[paused].GetStatus(), restored[paused].GetTraceInterval().TotalMilliseconds));
                Assert.Equal((CollectorStatus.Paused, 300d), (restored[reopened].GetStatus(), restored[reopened].GetTraceInterval().TotalMilliseconds));
                Assert.Equal(csv, PingServerTests.Csv(server, restored[reopened].CollectorID));
                Assert.Equal(2, server.GetAllSummaryDetails().Single(s => s.Name == "All three").Hosts.Count);
            }
            Assert.Empty(errors);
        }

        [Fact]
        public void ADeletedCommentStaysDeletedAndALaterOneKeepsItsTextAfterARestart()
        {
            string sessionID;
            using (Connections storage = Connections.Open(folder, errors.Add))
            using (IPingServer server = PingServerTests.Engine(folder, storage))
            {
                ICollector collector = PingServerTests.TraceLoopback(server, 1);
                collector.UpdateComment(collector.UpdateComment(new Comment(DateTime.UtcNow, "modem restarted"), CommentAction.Create), CommentAction.Delete);
                collector.UpdateComment(new Comment(DateTime.UtcNow, "cable replaced"), CommentAction.Create);
                sessionID = collector.SessionID;
            }

            using (Connections storage = Connections.Open(folder, errors.Add))
            using (IPingServer server = PingServerTests.Engine(folder, storage))
                Assert.Equal("cable replaced", server.GetCollectorByID(server.LoadSession(sessionID)).GetComments().Single().Text);
            Assert.Empty(errors);
        }

        [Fact]
        public void ADatabaseAtLevel1004IsUpgradedTo1007()
        {
            string id = SaveSession();
            string file = Directory.GetFiles(Path.Combine(folder, "SampleSets", id)).Single();
            Execute(file, "PRAGMA user_version = 1004; DROP INDEX SampleSets_DateTime");

            using (Connections storage = Connections.Open(folder, errors.Add))
                storage.OpenSession(id, false);

            Assert.Equal(1007L, Execute(file, "PRAGMA user_version"));
            Assert.Equal(1L, Execute(file, "SELECT COUNT(*) FROM sqlite_master WHERE name = 'SampleSets_DateTime'"));
            Assert.Empty(errors);
        }

        [Fact]
        public void ASquadListsItsTwoSessions()
        {
            using (Connections storage = Connections.Open(folder, errors.Add))
            {
                string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
                storage.CreateSessionWithOptions(first, "first.test");
                storage.CreateSessionWithOptions(second, "second.test");
                var squad = new Squad { Guid = Guid.NewGuid(), CreatedTimestamp = T0, Description = "Office" };
                storage.SquadManager.SaveSquad(squad);
                storage.SquadManager.AssignSquadMember(first, squad.DbID);
                storage.SquadManager.AssignSquadMember(second, squad.DbID);

                Assert.Equal("Office", storage.SquadManager.GetSquadByGuid(squad.Guid.ToString()).Description);
                Assert.Equal(new[] { first, second }, storage.SquadManager.GetSquadSessions(squad.DbID).Select(session => session.SessionID));
            }
            Assert.Empty(errors);
        }

        private static object Execute(string file, string sql)
        {
            using (var connection = new SqliteConnection("Data Source=" + file + ";Pooling=False"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }
    }
}
