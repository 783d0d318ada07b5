// Stand-in for the PingPlotter Cloud hub (MagHub), the outside server the cloud clients connect to. It listens on
// loopback at http://127.0.0.1:48083/, so a config URL such as http://127.0.0.1:48083/client?id=<agent id>&key=<key>
// points an agent (sentinel) at it, and http://127.0.0.1:48083/magneto?id=<console id>&key=<key> a console (Magneto).
// On their websockets (/sentinel, /magneto) it accepts the connect handshake, giving each agent id a SentinelID of its
// own, sends heartbeats at the interval a client sets, passes a console's message to the agent its SentinelID names and
// an agent's message to the console its MagnetoUniqueID names, and sends an agent what it is given to send (SendAsync);
// what it sends an agent is numbered as the hub numbers its messages. No accounts, sessions, stored messages or web API.
// Run it alone (dotnet run; Ctrl+C or SIGTERM stops it) or start it from a test.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MagHubShared.ClientConnection;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MagHub
{
    public sealed class HubStandIn : IDisposable
    {
        public const string Prefix = "http://127.0.0.1:48083/";

        class Client
        {
            public long SentinelID;
            public long LastMessageID;
            public HttpContext Connection;
            public MessageReaderWriter ReaderWriter;
        }

        readonly WebApplication app;
        // by "sentinel:<agent id>" and "magneto:<console id>"
        readonly ConcurrentDictionary<string, Client> clients = new ConcurrentDictionary<string, Client>();
        long lastSentinelID;

        public HubStandIn()
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(Prefix);
            builder.Logging.ClearProviders();
            app = builder.Build();
            app.UseWebSockets();
            app.Map("/sentinel", context => ServeClientAsync(context, "sentinel"));
            app.Map("/magneto", context => ServeClientAsync(context, "magneto"));
            // a stop waits for the open requests: the clients' sockets go when it begins
            app.Lifetime.ApplicationStopping.Register(DropConnections);
            app.StartAsync().GetAwaiter().GetResult();
        }

        /// <summary>Raised with each accepted connect handshake.</summary>
        public event Action<ConnectMessage> Connected;

        async Task ServeClientAsync(HttpContext context, string kind)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }

            var readerWriter = new MessageReaderWriter(await context.WebSockets.AcceptWebSocketAsync(), Serializer.Instance);
            Timer heartbeat = null;
            Client client = null;
            try
            {
                var connect = (await readerWriter.ReadAsync()).Message as ConnectMessage;
                if (string.IsNullOrEmpty(connect?.UniqueID) || string.IsNullOrEmpty(connect.SecurityKey))
                {
                    await readerWriter.WriteAsync(new ConnectResponseMessage { Result = StreamConnectionResult.InvalidCredentials, ErrorMessage = "An id and key are needed" });
                    return;
                }

                client = clients.GetOrAdd(kind + ":" + connect.UniqueID, _ => new Client { SentinelID = kind == "sentinel" ? Interlocked.Increment(ref lastSentinelID) : 0 });
                lock (client)
                {
                    client.Connection?.Abort();
                    client.Connection = context;
                    client.ReaderWriter = readerWriter;
                }
                await readerWriter.WriteAsync(new ConnectResponseMessage { Result = StreamConnectionResult.Accepted, SentinelID = client.SentinelID });
                Connected?.Invoke(connect);

                object message;
                while ((message = (await readerWriter.ReadAsync(context.RequestAborted)).Message) != null)
                {
                    if (message is SetHeartbeatIntervalMessage interval)
                    {
                        heartbeat?.Dispose();
                        heartbeat = new Timer(_ => readerWriter.WriteAsync(new HeartbeatMessage()).ContinueWith(t => t.Exception), null, interval.Interval, interval.Interval);
                    }
                    else if (Addressee(kind, message) is Client addressee)
                    {
                        await SendAsync(addressee, message);
                    }
                }
            }
            catch (Exception)
            {
                // the connection dropped, or the client sent what the hub cannot read: either way it ends
            }
            finally
            {
                heartbeat?.Dispose();
                if (client != null)
                {
                    lock (client)
                    {
                        if (client.Connection == context)
                            client.Connection = null;
                    }
                }
                context.Abort();
            }
        }

        // A console's message goes to the agent its SentinelID names, an agent's to the console its MagnetoUniqueID names.
        Client Addressee(string kind, object message)
        {
            object to = message.GetType().GetProperty(kind == "magneto" ? "SentinelID" : "MagnetoUniqueID")?.GetValue(message);
            if (kind == "magneto")
                return clients.Values.FirstOrDefault(c => c.SentinelID != 0 && Equals(c.SentinelID, to));
            return to is string console && clients.TryGetValue("magneto:" + console, out Client client) ? client : null;
        }

        static Task SendAsync(Client client, object message)
        {
            lock (client)
            {
                return client.Connection == null ? Task.CompletedTask : client.ReaderWriter.WriteAsync(message, ++client.LastMessageID);
            }
        }

        /// <summary>Sends a connected agent a message, numbered after the last one the hub sent it.</summary>
        public Task SendAsync(string agentID, object message)
        {
            return SendAsync(clients["sentinel:" + agentID], message);
        }

        /// <summary>Drops every client's connection without a close handshake, as a broken network would.</summary>
        public void DropConnections()
        {
            foreach (Client client in clients.Values)
            {
                lock (client)
                {
                    client.Connection?.Abort();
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
                hub.Connected += connect => Console.WriteLine($"{connect.UniqueID} connected (last message received: {connect.LastMessageReceivedID})");
                Console.WriteLine($"PingPlotter Cloud hub stand-in at {Prefix}; point an agent at it with {Prefix}client?id=<agent id>&key=<key>");
                hub.app.WaitForShutdown();
            }
        }
    }
}
