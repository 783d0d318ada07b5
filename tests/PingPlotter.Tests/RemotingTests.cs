using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Remoting;
using Xunit;

namespace PingPlotter.Tests
{
    [Contract(1)]
    public interface ISample
    {
        [Member(1)] string Name { get; set; }
        [Member(2)] IPAddress Address { get; set; }
    }

    [ConstructClass(ConstructType.All)]
    public class Sample : ISample
    {
        public string Name { get; set; }
        public IPAddress Address { get; set; }
    }

    /// <summary>A second class for the same contract: the client's own construct type wins over All.</summary>
    [ConstructClass(ConstructType.Client)]
    public class ClientSample : Sample
    {
    }

    public delegate void SampleAddedHandler(ISample sample);

    [Contract(1)]
    public interface ISampleStore
    {
        event SampleAddedHandler SampleAdded;
        ISample Add(string name, int lastOctet);
    }

    public class SampleStoreService : RemotableService, ISampleStore
    {
        class StoredSample : ISample
        {
            public string Name { get; set; }
            public IPAddress Address { get; set; }
        }

        public event SampleAddedHandler SampleAdded;

        public SampleStoreService(IServerTransport transport) : base(transport, "SampleStore", true) { }

        public ISample Add(string name, int lastOctet)
        {
            var sample = new StoredSample { Name = name, Address = new IPAddress(new byte[] { 127, 0, 0, (byte)lastOctet }) };
            SampleAdded?.Invoke(sample);
            return sample;
        }
    }

    public class SampleStoreProxy : Remotable, ISampleStore
    {
        public SampleStoreProxy(string contractID, IClientTransport transport) : base(contractID, transport) { }

        public event SampleAddedHandler SampleAdded { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }

        public ISample Add(string name, int lastOctet) => DoRemoteFunction<ISample>(nameof(Add), name, lastOctet);
    }

    [Collection("App")]
    public class RemotingTests
    {
        static async Task<(BasicTcpServer, BasicTcpClient, SampleStoreProxy)> ConnectAsync(bool refusedFirst = false)
        {
            ContractHelper.Init(ConstructType.Xamarin, typeof(Remotable).Assembly, typeof(RemotingTests).Assembly);
            ContractHelper.Init(ConstructType.Client, typeof(Remotable).Assembly, typeof(RemotingTests).Assembly);
            var server = new BasicTcpServer(new APIInfo("1.0", 1, 1), "test service");
            new SampleStoreService(server);
            server.Start(0, false);
            var client = new BasicTcpClient(new APIInfo("1.0", 1, 1));
            if (refusedFirst)
            {
                var closed = new TcpListener(IPAddress.Loopback, 0);
                closed.Start();
                closed.Stop();
                await Assert.ThrowsAsync<SocketException>(() => client.Connect("127.0.0.1", ((IPEndPoint)closed.LocalEndpoint).Port));
            }
            await client.Connect("127.0.0.1", server.Port);
            return (server, client, new SampleStoreProxy(client.GetSingletonServiceIDByName("SampleStore"), client));
        }

        [Fact]
        public async Task CallReturnsTheServiceValueAndEventReachesTheSubscriber()
        {
            var (server, client, store) = await ConnectAsync();
            var seen = new TaskCompletionSource<ISample>();
            store.SampleAdded += s => seen.TrySetResult(s);

            var returned = store.Add("first", 5);
            var raised = await seen.Task.WaitAsync(TimeSpan.FromSeconds(10));

            Assert.IsType<ClientSample>(returned);
            Assert.Equal("first", returned.Name);
            Assert.Equal(IPAddress.Parse("127.0.0.5"), returned.Address);
            Assert.Equal("first", raised.Name);
            client.Dispose();
            server.Dispose();
        }

        // A client connected after a refused attempt (as one waiting for the service retries) sends its calls apart.
        [Fact]
        public async Task CallsOfAClientConnectedAfterARefusedAttemptAllComeBack()
        {
            var (server, client, store) = await ConnectAsync(refusedFirst: true);
            string[] names = Enumerable.Range(0, 3000).Select(i => "sample" + i).ToArray();

            // 30 callers at once, each making its calls one after another
            var callers = names.Chunk(100).Select(chunk => Task.Factory.StartNew(() => chunk.Select(name => store.Add(name, 5).Name).ToArray(), TaskCreationOptions.LongRunning));
            string[][] returned = await Task.WhenAll(callers).WaitAsync(TimeSpan.FromSeconds(30));

            Assert.Equal(names, returned.SelectMany(r => r));
            client.Dispose();
            server.Dispose();
        }

        [Fact]
        public async Task DroppedConnectionIsReportedToTheClient()
        {
            var (server, client, _) = await ConnectAsync();
            var state = new TaskCompletionSource<ConnectionState>();
            client.ConnectionChangedEvent += (transport, s) => state.TrySetResult(s);

            server.Dispose();

            Assert.Equal(ConnectionState.Disconnected, await state.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(client.IsConnected);
        }
    }
}
