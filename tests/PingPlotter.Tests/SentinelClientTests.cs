using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using AlertClient;
using DataAccess;
using MagHub;
using MagHubClient;
using MagHubShared;
using MagHubShared.ClientConnection;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.Serialization;
using MagHubShared.SessionSyncState;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;
using Seldevel.Utils;
using Xunit;

namespace PingPlotter.Tests
{
    [Collection("App")]
    public class SentinelClientTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

        [Fact]
        public async Task AgentKeepsItsHubConnectionThroughADroppedSocket()
        {
            using (var hub = new HubStandIn())
            {
                var connects = new BufferBlock<ConnectMessage>();
                hub.Connected += connect => connects.Post(connect);
                var established = new SemaphoreSlim(0);
                Assert.True(MagHubConfigUrl.TryParse(HubStandIn.Prefix + "client?id=agent-1&key=secret", out var config));
                var client = new SentinelClient(config, "machine-1", "1.0", 3, 0);
                client.ConnectionEstablished += () => established.Release();
                try
                {
                    client.StartConnectionMaintainer();
                    Assert.True(await established.WaitAsync(Wait));
                    Assert.Equal(0, (await connects.ReceiveAsync(Wait)).LastMessageReceivedID);
                    long sentinelID = client.SentinelID;
                    Assert.NotEqual(0, sentinelID);

                    var lookup = client.WaitForResponse<SidekickTargetLookupMessage>();
                    await hub.SendAsync("agent-1", new SidekickTargetLookupMessage { SpecialName = "LocalNetwork" });
                    Assert.Equal("LocalNetwork", (await lookup.WaitAsync(Wait)).SpecialName);

                    hub.DropConnections();
                    Assert.True(await established.WaitAsync(Wait));
                    Assert.Equal(1, (await connects.ReceiveAsync(Wait)).LastMessageReceivedID);
                    Assert.Equal(sentinelID, client.SentinelID);
                    Assert.True(client.IsConnected);
                }
                finally
                {
                    client.Close();
                }
            }
        }

        // The engine is the agent; a console asks it through the hub for a trace of 127.0.0.1 and gets its hosts, route
        // and sample sets, and the target again when it is renamed; restarted, the agent runs the session the hub names
        // running again and sends on from there: the stored sample sets past the one the console holds, once each, then the
        // new ones, and the hosts it loaded and renames past the last host the console holds.
        [Fact]
        public async Task ConsoleStartsATraceOnTheAgentThroughTheHubAndReceivesItsSamples()
        {
            string dataDirectory = Path.Combine(Path.GetTempPath(), "pp-agent-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDirectory);
            var settings = new SettingStorage(dataDirectory, (path, throwIfNotFound) => null);
            settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Standard);
            settings.GetServerConfiguration().Engine.Timeout = TimeSpan.FromSeconds(1);
            Assert.True(MagHubConfigUrl.TryParse(HubStandIn.Prefix + "magneto?id=console-1&key=secret", out var consoleUrl));
            var console = new MagnetoClient(consoleUrl, "machine-2", "1.0", 3, 0);
            var received = new BufferBlock<SessionDataUpdateMessage>();
            var hostsSent = new List<HostMessageData>();
            console.MessageReceived += message => received.Post(message as SessionDataUpdateMessage);
            async Task<Dictionary<SessionDataType, object[]>> ReceiveSamplesAsync()
            {
                var data = new Dictionary<SessionDataType, object[]>();
                while (!data.ContainsKey(SessionDataType.SampleSet))
                {
                    SessionDataUpdateMessage message = await received.ReceiveAsync(Wait);
                    if (message?.SessionUniqueID != "session-1")
                        continue;
                    data[message.DataType] = ((Array)Serializer.Instance.Unpack(SessionDataTypeMapping.GetTypeForSessionData(message.DataType).MakeArrayType(), message.Data)).Cast<object>().ToArray();
                    if (message.DataType == SessionDataType.Host)
                        hostsSent.AddRange(data[SessionDataType.Host].Cast<HostMessageData>());
                }
                return data;
            }
            async Task RenameTargetAsync(CloudConnectHost agent, string alias)
            {
                ICollector collector = await agent.GetCollectorBySessionId("session-1");
                collector.RenameHost(collector.TargetHost.HostID, alias);
                for (int i = 0; i < 10 && !hostsSent.Any(host => host.Alias == alias); i++)
                    await ReceiveSamplesAsync();
            }
            using (var hub = new HubStandIn())
            {
                SampleSetMessageData sample;
                var held = new List<SampleSetMessageData>();
                using (var storage = Connections.Open(dataDirectory, ex => { }))
                using (var agent = new CloudConnectHost(null, settings, storage, dataDirectory))
                {
                    try
                    {
                        agent.UseMagHubConfigUrl(HubStandIn.Prefix + "client?id=agent-2&key=secret");
                        console.StartConnectionMaintainer();
                        for (int i = 0; i < 150 && !(agent.Hub.SentinelClient.IsConnected && console.ConnectionState == MagHubClientConnectionState.ConnectionEstablished); i++)
                            await Task.Delay(100);

                        var result = await console.SendMessageWithExpectedResponse<CreateNewSessionResultMessage>(new CancellationTokenSource(Wait).Token,
                            new CreateNewSessionMessage { RequestUniqueID = "request-1", SentinelID = agent.Hub.SentinelClient.SentinelID, MagnetoUniqueID = "console-1", SessionUniqueId = "session-1", SessionID = 1, TargetDescription = "127.0.0.1", TraceInterval = 1000 },
                            r => r.SessionUniqueID == "session-1");
                        Assert.True(result.Successful, result.ErrorMessage);
                        Assert.Equal("127.0.0.1", result.TargetIPAddress);

                        var data = await ReceiveSamplesAsync();
                        HostMessageData target = data[SessionDataType.Host].Cast<HostMessageData>().Single(host => host.IPAddress == "127.0.0.1");
                        RouteMessageData route = data[SessionDataType.Route].Cast<RouteMessageData>().Single();
                        Assert.Equal(new[] { target.HostID }, route.HostIDs);
                        held.AddRange(data[SessionDataType.SampleSet].Cast<SampleSetMessageData>());
                        sample = held[0];
                        Assert.Equal(route.ObjectID, sample.RouteID);
                        Assert.True(BitConverter.ToSingle(sample.Latencies, 0) >= 0);
                        while (held.Count < 3)
                            held.AddRange((await ReceiveSamplesAsync())[SessionDataType.SampleSet].Cast<SampleSetMessageData>());
                        await RenameTargetAsync(agent, "modem");
                    }
                    finally
                    {
                        agent.Hub.SentinelClient.Close();
                    }
                }
                long restarted = DateTime.UtcNow.ToUnixTime();
                using (var storage = Connections.Open(dataDirectory, ex => { }))
                using (var agent = new CloudConnectHost(null, settings, storage, dataDirectory))
                {
                    try
                    {
                        agent.UseMagHubConfigUrl(HubStandIn.Prefix + "client?id=agent-2&key=secret");
                        for (int i = 0; i < 150 && !agent.Hub.SentinelClient.IsConnected; i++)
                            await Task.Delay(100);
                        received.TryReceiveAll(out _);
                        await hub.SendAsync("agent-2", new SessionSyncStatesMessage { SyncStates = new[] { new SentinelSessionSyncState { SessionID = 1, SessionUniqueID = "session-1", OriginalTarget = "127.0.0.1", TraceInterval = 1000, TraceStatus = TraceStatusEnum.Running, LastHostUpdateID = hostsSent.Last().ObjectID, LastRouteID = long.MaxValue, LastSampleSetID = sample.ObjectID } } });
                        var sent = new List<SampleSetMessageData>();
                        while (!sent.Any(next => next.SampleSetDateTime > restarted))
                            sent.AddRange((await ReceiveSamplesAsync())[SessionDataType.SampleSet].Cast<SampleSetMessageData>());
                        Assert.Equal(held.Skip(1).Select(next => next.ObjectID), sent.Take(held.Count - 1).Select(next => next.ObjectID));
                        Assert.Equal(sent.Select(next => next.ObjectID).Distinct().OrderBy(id => id), sent.Select(next => next.ObjectID));
                        await RenameTargetAsync(agent, "router");
                        Assert.Equal(new[] { "", "modem", "modem", "router" }, hostsSent.Select(host => host.Alias ?? ""));
                        Assert.Equal(hostsSent.Select(host => host.ObjectID).Distinct().OrderBy(id => id), hostsSent.Select(host => host.ObjectID));
                    }
                    finally
                    {
                        console.Close();
                        agent.Hub.SentinelClient.Close();
                    }
                }
            }
            Directory.Delete(dataDirectory, true);
        }
    }
}
