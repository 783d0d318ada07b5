// Stand-in for the PingPlotter Cloud hub (MagHub), the outside server the cloud clients connect to. It listens on
// loopback at http://127.0.0.1:48083/, so a config URL such as http://127.0.0.1:48083/client?id=<agent id>&key=<key>
// points an agent (sentinel) at it. On an agent's websocket (/sentinel) it accepts the connect handshake, giving each
// agent id a SentinelID of its own, sends heartbeats at the interval the agent sets, and sends the agent what it is
// given to send (SendAsync), numbered as the hub numbers its messages. No accounts, sessions or stored messages.
// Run it alone (dotnet run) or start it from a test.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using MagHubShared.ClientConnection;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace MagHub
{
    public sealed class HubStandIn : IDisposable
    {
        public const string Prefix = "http://127.0.0.1:48083/";

        class Agent
        {
            public long SentinelID;
            public long LastMessageID;
            public HttpContext Connection;
            public MessageReaderWriter ReaderWriter;
        }

        readonly WebApplication app;
        readonly ConcurrentDictionary<string, Agent> agents = new ConcurrentDictionary<string, Agent>();
        long lastSentinelID;

        public HubStandIn()
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(Prefix);
            builder.Logging.ClearProviders();
            app = builder.Build();
            app.UseWebSockets();
            app.Map("/sentinel", ServeAgentAsync);
            app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>Raised with each accepted connect handshake.</summary>
        public event Action<ConnectMessage> Connected;

        async Task ServeAgentAsync(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            var readerWriter = new MessageReaderWriter(await context.WebSockets.AcceptWebSocketAsync(), Serializer.Instance);
            Timer heartbeat = null;
            Agent agent = null;
            try
            {
                var connect = (await readerWriter.ReadAsync()).Message as ConnectMessage;
                if (string.IsNullOrEmpty(connect?.UniqueID) || string.IsNullOrEmpty(connect.SecurityKey))
                {
                    await readerWriter.WriteAsync(new ConnectResponseMessage { Result = StreamConnectionResult.InvalidCredentials, ErrorMessage = "An agent id and key are needed" });
                    return;
                }

                agent = agents.GetOrAdd(connect.UniqueID, _ => new Agent { SentinelID = Interlocked.Increment(ref lastSentinelID) });
                lock (agent)
                {
                    agent.Connection?.Abort();
                    agent.Connection = context;
                    agent.ReaderWriter = readerWriter;
                }
                await readerWriter.WriteAsync(new ConnectResponseMessage { Result = StreamConnectionResult.Accepted, SentinelID = agent.SentinelID });
                Connected?.Invoke(connect);

                object message;
                while ((message = (await readerWriter.ReadAsync(context.RequestAborted)).Message) != null)
                {
                    if (message is SetHeartbeatIntervalMessage interval)
                    {
                        heartbeat?.Dispose();
                        heartbeat = new Timer(_ => readerWriter.WriteAsync(new HeartbeatMessage()).ContinueWith(t => t.Exception), null, interval.Interval, interval.Interval);
                    }
                }
            }
            catch (Exception)
            {
                // the connection dropped, or the agent sent what the hub cannot read: either way it ends
            }
            finally
            {
                heartbeat?.Dispose();
                if (agent != null)
                {
                    lock (agent)
                    {
                        if (agent.Connection == context)
                            agent.Connection = null;
                    }
                }
                context.Abort();
            }
        }

        /// <summary>Sends a connected agent a message, numbered after the last one the hub sent it.</summary>
        public Task SendAsync(string agentID, object message)
        {
            Agent agent = agents[agentID];
            lock (agent)
            {
                return agent.ReaderWriter.WriteAsync(message, ++agent.LastMessageID);
            }
        }

        /// <summary>Drops every agent's connection without a close handshake, as a broken network would.</summary>
        public void DropConnections()
        {
            foreach (Agent agent in agents.Values)
            {
                lock (agent)
                {
                    agent.Connection?.Abort();
                }
            }
        }

        public void Dispose()
        {
            DropConnections();
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }

        static void Main()
        {
            using (var hub = new HubStandIn())
            {
                hub.Connected += connect => Console.WriteLine($"Agent {connect.UniqueID} connected (last message received: {connect.LastMessageReceivedID})");
                Console.WriteLine($"PingPlotter Cloud hub stand-in at {Prefix}; point an agent at it with {Prefix}client?id=<agent id>&key=<key>");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
