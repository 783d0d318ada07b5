using System;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHub;
using MagHubClient;
using MagHubShared;
using MagHubShared.ClientConnection;
using MagHubShared.Messaging.Messages.SentinelMessages;
using Xunit;

namespace PingPlotter.Tests
{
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
    }
}
