using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Remoting
{
    /// <summary>
    /// The server transport: accepts clients on a TCP port and carries the same frames BasicTcpClient speaks
    /// (1 byte TransportDirective, int32 length, payload): a JSON handshake, then protobuf Messages routed to
    /// the registered services by contract ID.
    /// </summary>
    public class BasicTcpServer : IServerTransport, IDisposable
    {
        const int HEADER_SIZE = 5;

        class Connection
        {
            public ClientInfo Info;
            public TcpClient Socket;
            public NetworkStream Stream;
            public readonly object WriteLock = new object();
        }

        readonly APIInfo _apiInfo;
        readonly string _description;
        readonly ContractHelper _contractHelper;
        readonly ConcurrentDictionary<string, RemotableService> _services = new ConcurrentDictionary<string, RemotableService>();
        readonly ConcurrentDictionary<string, string> _serviceSingletons = new ConcurrentDictionary<string, string>();
        readonly ConcurrentDictionary<int, Connection> _connections = new ConcurrentDictionary<int, Connection>();
        TcpListener _listener;

        public event Action<ClientInfo> ClientConnectedEvent;
        public event Action<ClientInfo> ClientDisconnectedEvent;
        public event EventHandler<Exception> ContextExceptionEvent;
        public event Action<Message> TraceMessage;

        public int Port { get; private set; }

        public BasicTcpServer(APIInfo apiInfo, string description)
        {
            _apiInfo = apiInfo;
            _description = description;
            _contractHelper = ContractHelper.Helpers[ConstructType.Xamarin];
        }

        public Dictionary<string, string> GetServiceSingletons()
        {
            return new Dictionary<string, string>(_serviceSingletons);
        }

        /// <summary>
        /// Listens on the loopback address, or on every address when remote clients are allowed; port 0 takes a free one.
        /// </summary>
        public void Start(int port, bool allowRemoteClients)
        {
            _listener = new TcpListener(allowRemoteClients ? IPAddress.Any : IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptClients);
        }

        public void StopListeningForClients()
        {
            _listener?.Stop();
        }

        public void RegisterAsServiceSingleton(string serviceName, RemotableService service)
        {
            _serviceSingletons[serviceName] = service.ContractID;
        }

        public void RegisterRemotable(RemotableService service)
        {
            _services[service.ContractID] = service;
        }

        public void UnregisterRemotable(RemotableService service)
        {
            _services.TryRemove(service.ContractID, out _);
        }

        public void SendMessageAsync(int clientID, Message message)
        {
            if (!_connections.TryGetValue(clientID, out var connection))
            {
                return;
            }

            TraceMessage?.Invoke(message);
            var serializer = _contractHelper.GetSerializer(connection.Info.NegotiatedAPI);
            byte[] bytes;
            try
            {
                bytes = message.Serialize(serializer);
            }
            catch (Exception ex) when (message.Type == MessageType.Response && message.Error == null)
            {
                // a reply that cannot be serialized goes back as the error, so the caller does not wait for it
                bytes = Message.CreateResponse(message, new RemoteError(ex)).Serialize(serializer);
            }
            Write(connection, TransportDirective.Message, bytes);
        }

        async Task AcceptClients()
        {
            while (true)
            {
                TcpClient socket;
                try
                {
                    socket = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException || ex is InvalidOperationException)
                {
                    return;
                }

                socket.NoDelay = true;
                var connection = new Connection { Info = new ClientInfo { EndPoint = socket.Client.RemoteEndPoint }, Socket = socket, Stream = socket.GetStream() };
                var reader = new Thread(() => ReadMessages(connection)) { IsBackground = true, Name = "Remoting/TcpServer/MessageReader" };
                reader.Start();
            }
        }

        void ReadMessages(Connection connection)
        {
            var header = new byte[HEADER_SIZE];
            try
            {
                while (TransportHelper.ReadBytes(connection.Stream, header, HEADER_SIZE) != -1)
                {
                    var directive = (TransportDirective)header[0];
                    var buffer = ReadFrame(connection, BitConverter.ToInt32(header, 1));
                    if (buffer == null)
                    {
                        break;
                    }

                    if (directive == TransportDirective.Handshake)
                    {
                        Handshake(connection, HandshakeRequest.Deserialize(buffer));
                    }
                    else if (directive == TransportDirective.Message && connection.Info.NegotiatedAPI > 0)
                    {
                        var message = Message.Deserialize(_contractHelper.GetSerializer(connection.Info.NegotiatedAPI), buffer);
                        TraceMessage?.Invoke(message);
                        Task.Run(() => Dispatch(connection, message));
                    }
                    else
                    {
                        throw new Exception("TCP message framing exception: unexpected TransportDirective " + directive);
                    }
                }
            }
            catch (Exception ex)
            {
                ContextExceptionEvent?.Invoke(this, ex);
            }

            Drop(connection);
        }

        static byte[] ReadFrame(Connection connection, int length)
        {
            // the buffer grows with the bytes that actually arrive, not with the announced length
            var buffer = new byte[Math.Min(length, Math.Max(connection.Socket.ReceiveBufferSize, 1))];
            for (int read = 0; read < length; read = buffer.Length)
            {
                if (read == buffer.Length)
                {
                    Array.Resize(ref buffer, (int)Math.Min(length, 2L * buffer.Length));
                }
                if (TransportHelper.ReadBytes(connection.Stream, buffer, buffer.Length - read, read) == -1)
                {
                    return null;
                }
            }
            return buffer;
        }

        void Handshake(Connection connection, HandshakeRequest request)
        {
            var response = new HandshakeResponse
            {
                ClientID = connection.Info.ID,
                PeerDescription = _description,
                AppVersion = _apiInfo.AppVersion,
                ServiceSingletons = GetServiceSingletons()
            };

            int negotiated = Math.Min(request.APIVersion, _apiInfo.APIVersion);
            if (request.RemotingVersion != Globals.RemotingVersion)
            {
                response.Error = $"Remoting version {request.RemotingVersion} is not supported, expected {Globals.RemotingVersion}";
            }
            else if (negotiated < Math.Max(request.LowestAPIVersion, _apiInfo.LowestAPIVersion))
            {
                response.Error = $"No common API version: client {request.LowestAPIVersion}-{request.APIVersion}, server {_apiInfo.LowestAPIVersion}-{_apiInfo.APIVersion}";
            }
            else
            {
                response.NegotiatedAPI = negotiated;
            }

            bool isNew = connection.Info.NegotiatedAPI == 0 && response.NegotiatedAPI > 0;
            connection.Info.NegotiatedAPI = response.NegotiatedAPI;
            if (isNew)
            {
                _connections[connection.Info.ID] = connection;
            }

            Write(connection, TransportDirective.Handshake, response.Serialize());
            if (isNew)
            {
                ClientConnectedEvent?.Invoke(connection.Info);
            }
        }

        async Task Dispatch(Connection connection, Message message)
        {
            try
            {
                if (message.Error != null && message.Type == MessageType.InvokeFunction)
                {
                    SendMessageAsync(connection.Info.ID, Message.CreateResponse(message, message.Error));
                }
                else if (_services.TryGetValue(message.Contract ?? string.Empty, out var service))
                {
                    await service.OnMessageReceived(connection.Info, message);
                }
                else if (message.Type == MessageType.InvokeFunction)
                {
                    SendMessageAsync(connection.Info.ID, Message.CreateResponse(message, new RemoteError(new ServiceNotFoundException(message))));
                }
            }
            catch (Exception ex)
            {
                ContextExceptionEvent?.Invoke(this, ex);
            }
        }

        void Write(Connection connection, TransportDirective directive, byte[] bytes)
        {
            var header = new byte[HEADER_SIZE];
            header[0] = (byte)directive;
            BitConverter.GetBytes(bytes.Length).CopyTo(header, 1);
            try
            {
                lock (connection.WriteLock)
                {
                    connection.Stream.Write(header, 0, HEADER_SIZE);
                    connection.Stream.Write(bytes, 0, bytes.Length);
                    connection.Stream.Flush();
                }
            }
            catch (Exception ex) when (ex is System.IO.IOException || ex is ObjectDisposedException)
            {
                Drop(connection);
            }
        }

        void Drop(Connection connection)
        {
            connection.Socket.Close();
            if (_connections.TryRemove(connection.Info.ID, out _))
            {
                ClientDisconnectedEvent?.Invoke(connection.Info);
            }
        }

        public void Dispose()
        {
            StopListeningForClients();
            foreach (var connection in _connections.Values.ToArray())
            {
                Drop(connection);
            }
        }
    }
}
