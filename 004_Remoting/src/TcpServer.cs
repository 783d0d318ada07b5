/*
 * Client-tracking types and a TCP client transport. ClientInfo issues process-wide IDs, and
 * ClientSubscriptions keeps a per-event set of client IDs. BasicTcpClient runs three long-running
 * loops tied to one CancellationTokenSource: a reader that parses framed packets into the inbox or
 * handles handshakes, a processor that deserializes inbox messages and routes them to registered
 * Remotables, and a sender that drains the outbox to the stream. Connect sets NegotiatedAPI and
 * the connected flag only after a successful handshake, and SendMessageAsync refuses to send
 * before that.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Utils;

namespace Remoting
{
    /// <summary>
    /// Each instance gets a fresh ID at construction; NegotiatedAPI is only set by the constructor
    /// taking it.
    /// </summary>
    public class ClientInfo
    {
        public int ID;
        public virtual EndPoint EndPoint { get; set; }

        public int NegotiatedAPI;

        /// <summary>
        /// Shared by all instances; Interlocked.Increment returns the new value, so the first ID
        /// issued is 2 and concurrent constructors still get distinct IDs.
        /// </summary>
        static int NextID = 1;

        public ClientInfo(int negotiatedAPI)
        {
            ID = GetNextClientID();
            NegotiatedAPI = negotiatedAPI;
        }

        public ClientInfo()
        {
            ID = GetNextClientID();
        }

        int GetNextClientID()
        {
            return Interlocked.Increment(ref NextID);
        }
    }

    public class Subscription
    {
        public int ClientID;

        public Subscription(int clientID)
        {
            ClientID = clientID;
        }
    }

    /// <summary>
    /// Subscribed client IDs for one event, guarded by locking the list itself.
    /// </summary>
    public class ClientSubscriptions
    {
        List<Subscription> _subscriptions;
        public string EventName;

        public ClientSubscriptions(string eventName)
        {
            EventName = eventName;
            _subscriptions = new List<Subscription>();
        }

        /// <summary>
        /// Adding a client that is already present is a no-op, so each client appears at most once.
        /// </summary>
        public void Add(int clientID)
        {
            lock (_subscriptions)
            {
                Subscription subscription = null;
                foreach (var sub in _subscriptions)
                {
                    if (sub.ClientID == clientID)
                    {
                        subscription = sub;
                        break;
                    }
                }

                if (subscription != null)
                {
                    return;
                }

                subscription = new Subscription(clientID);
                _subscriptions.Add(subscription);
            }
        }

        /// <summary>
        /// Removing an absent client is a no-op.
        /// </summary>
        public void Remove(int clientID)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.ClientID == clientID);
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate it while other threads Add
        /// or Remove; eventArgs does not affect the result.
        /// </summary>
        public List<Subscription> GetInvokeList(object[] eventArgs)
        {
            lock (_subscriptions)
            {
                var invokeList = new List<Subscription>();
                foreach (var clientID in _subscriptions)
                {
                    invokeList.Add(clientID);
                }

                return invokeList;
            }
        }
    }

    public class NotConnectedException : Exception
    {
        /// <summary>
        /// Overridden with a plain dictionary so the constructor can store connection details in
        /// it.
        /// </summary>
        public override System.Collections.IDictionary Data { get; } = new Dictionary<string, object>();

        public NotConnectedException()
        {
        }
        public NotConnectedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps host, port and the unsent message in Data so a handler can inspect or resend what
        /// failed.
        /// </summary>
        public NotConnectedException(string message, string host, long port, Message messageContents) 
            : base(message)
        {
            Data["host"] = host;
            Data["port"] = port;
            Data["message"] = messageContents;
        }

        public NotConnectedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Client uses the Remotable base intead but keeping this here for debug
    /// </summary>
    public class BasicTcpClient : IClientTransport, IDisposable
    {
        /// <summary>
        /// Set true only after a successful handshake and false only by Disconnect.
        /// </summary>
        bool _isConnected;
        public bool IsConnected
        {
            get
            {
                // Reading IsConnected has a side effect: if the flag is set but the socket reports
                // it is not connected, it forces Disconnect(true), which raises
                // ConnectionChangedEvent with Disconnected.
                if (_isConnected && _client?.Connected == false)
                {
                    Disconnect(true);
                }

                return _isConnected;
            }
        }

        public int NegotiatedAPI { get; private set; }

        public HandshakeResponse HandshakeResponse { get; private set; }

        Dictionary<string, string> _serverSingletonsServices;

        /// <summary>
        /// Looks up a singleton service ID received in the handshake; it throws if no handshake
        /// filled the map or the name is unknown.
        /// </summary>
        public string GetSingletonServiceIDByName(string name)
        {
            if (_serverSingletonsServices == null)
            {
                throw new Exception("Client did not complete a handshake properly and is missing the singleton service registery");
            }

            if (_serverSingletonsServices.TryGetValue(name, out var serviceId))
            {
                return serviceId;
            }

            throw new Exception("Client does not have a registered singleton service by name of " + name);
        }

        Remoting.APIInfo _apiInfo;
        ContractHelper _contractHelper;

        public event Action<Message> TraceMessage;
        public event EventHandler<Exception> ContextExceptionEvent;
        public event MessageReceivedHandler MessageReceivedEvent;
        public event ConnectionChangedHandler ConnectionChangedEvent;
        public event EventHandler SocketReceivedEvent;

        TcpClient _client;
        string _serverHost;
        NetworkStream _clientStream;
        /// <summary>
        /// ContractID to weak references of Remotables; the lock on this dictionary guards both it
        /// and its lists.
        /// </summary>
        Dictionary<string, List<WeakReference<Remotable>>> _services = new Dictionary<string, List<WeakReference<Remotable>>>();
        string _host;
        int _port;

        /// <summary>
        /// The outbox is drained only by MessageSender, the inbox only by MessageProcessor, and the
        /// dispatcher queue by SetupActionDispatcher.
        /// </summary>
        BufferBlock<OutboxItem> _outbox = new BufferBlock<OutboxItem>();
        BufferBlock<InboxItem> _inbox = new BufferBlock<InboxItem>();
        BufferBlock<Action> _messageDispatcherQueue = new BufferBlock<Action>();
        /// <summary>
        /// Cancelling it stops all three loops; Connect replaces it, so each run has its own token.
        /// </summary>
        CancellationTokenSource _cancelToken = new CancellationTokenSource();
        TaskCompletionSource<HandshakeResponse> _handshakeTaskResult = new TaskCompletionSource<HandshakeResponse>();

        /// <summary>
        /// Frame header: byte 0 is the TransportDirective, bytes 1 to 4 are the payload length as
        /// an Int32 from BitConverter.
        /// </summary>
        const int HEADER_SIZE = 5;


        /// <summary>
        /// True after Disconnect; it silences context exceptions and stops MessageSender from
        /// reconnecting.
        /// </summary>
        bool _wasDisconnected;

        public string GetAddress()
        {
            return _serverHost;
        }

        public BasicTcpClient(Remoting.APIInfo apiInfo)
        {
            _apiInfo = apiInfo;
            // Requires ContractHelper.Init(ConstructType.Client, ...) to have run beforehand.
            _contractHelper = ContractHelper.Helpers[ConstructType.Client];
        }

        void InvokeContextExceptionEvent(Exception ex)
        {
            // Errors raised while tearing down after a disconnect or cancel are dropped instead of
            // reported.
            if (_wasDisconnected || _cancelToken.IsCancellationRequested)
            {
                return;
            }

            ContextExceptionEvent?.Invoke(this, ex);
        }

        void StartServicerThread(Action act)
        {
            Task.Factory.StartNew(act, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Doesn't create thread, run from existing thread and it will return to event DisconnectedEvent when it has died
        /// </summary>
        public void ResetConnection()
        {
            // Returns early only when both disconnected and cancelled; otherwise it reconnects
            // synchronously on the calling thread to the host and port stored by Connect.
            if (_wasDisconnected && _cancelToken.IsCancellationRequested)
            {
                return;
            }

            _client = new TcpClient();
            _client.NoDelay = true;
            try
            {
                _client.Connect(_host, _port);
                _clientStream = _client.GetStream();
            }
            catch (SocketException)
            {
                Disconnect(true);
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sequence: cancel the previous run, open the socket, start sender, processor and reader,
        /// then post the handshake and wait up to 30 seconds for the reader to complete
        /// _handshakeTaskResult.
        /// </summary>
        public async Task<HandshakeResponse> Connect(string host, int port, bool onlyForConnectionVerification = false)
        {
            if (IsConnected)
            {
                Disconnect();
            }

            _host = host;
            _port = port;
            _wasDisconnected = false;
            // Cancelling first stops any loops of the previous connection before new ones start on
            // the new token.
            _cancelToken.Cancel();
            _cancelToken = new CancellationTokenSource();
            // RunContinuationsAsynchronously keeps the awaiting code here from running inline on
            // the reader thread when the reader calls SetResult.
            _handshakeTaskResult = new TaskCompletionSource<HandshakeResponse>(TaskCreationOptions.RunContinuationsAsynchronously);

            _serverHost = host.Trim() + ":" + port;

            // A verification-only connect starts no action dispatcher, so DispatchAction items
            // queue up unprocessed.
            if (!onlyForConnectionVerification)
            {
                SetupActionDispatcher();
            }

            _client = new TcpClient();
            try
            {                
                await _client.ConnectAsync(host, port);
                _clientStream = _client.GetStream();
                // started once connected: the loops of an attempt that was refused would share the stream with the next one's
                Task.Factory.StartNew(MessageSender, TaskCreationOptions.LongRunning);
                Task.Factory.StartNew(MessageProcessor, TaskCreationOptions.LongRunning);
                StartServicerThread(ReadMessages);
                SendHandshake();
                var timeoutTask = Task.Delay(TimeSpan.FromSeconds(30));
                if (await Task.WhenAny(timeoutTask, _handshakeTaskResult.Task) == timeoutTask)
                {
                    throw new Exception("Timeout while connecting to service");
                }

                // Rethrows the server's handshake error if the reader set an exception.
                return await _handshakeTaskResult.Task;
            }
            catch (SocketException)
            {
                Disconnect(true);
                throw;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// this will ensure that the client's message dispatcher is serviced
        /// if in non-GUI apps it is very important to setup this message dispatcher correctly, the outbound action will stop
        /// working until there is servicing of this message loop
        /// </summary>
        private async void SetupActionDispatcher()
        {
            try
            {
                while (!_cancelToken.IsCancellationRequested && await _messageDispatcherQueue.OutputAvailableAsync(_cancelToken.Token))
                {
                    try
                    {
                        // Each queued action runs on the thread pool; faults are reported through
                        // CheckTaskForException rather than caught here.
                        var task = Task.Run(_messageDispatcherQueue.Receive());
                        CheckTaskForException(task);
                    }
                    catch (Exception ex)
                    {
                        InvokeContextExceptionEvent(ex);
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// checks for exceptions and will callback the API user with any exception in the method
        /// </summary>
        /// <param name="task"></param>
        private void CheckTaskForException(Task task)
        {
            // OnlyOnFaulted runs this only for failed tasks; t.Exception is an AggregateException,
            // so its first inner exception is reported.
            task.ContinueWith(t =>
            {
                InvokeContextExceptionEvent(t.Exception.InnerException);
                return;
            }, 
            TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Sends an action back to the user thread so that UI is accessible
        /// </summary>
        /// <param name="act"></param>
        public void DispatchAction(Action act)
        {
            _messageDispatcherQueue.Post(act);
        }

        /// <summary>
        /// Use a dedicated(low stack) thread that is always reading from the stream, and
        /// queue each message to be processed 
        /// </summary>
        void ReadMessages()
        {
            Thread.CurrentThread.Name = "Remoting/TcpClient/MessageReader";
            byte[] headerBuffer = new byte[HEADER_SIZE];
            byte[] buffer = null;
            int length = 0;
            while (!_cancelToken.IsCancellationRequested)
            {
                // A return of -1 is treated as the stream ending and forces a disconnect.
                int readBytes = TransportHelper.ReadBytes(_clientStream, headerBuffer, HEADER_SIZE);
                if (readBytes == -1)
                {
                    Disconnect(true);
                    return;
                }

                if (_cancelToken.IsCancellationRequested)
                {
                    return;
                }

                // Any other directive byte throws on this thread, which ends the reader loop.
                var directive = (TransportDirective)headerBuffer[0];
                if (directive != TransportDirective.Message && directive != TransportDirective.Handshake)
                {
                    throw new Exception("TCP message framing exception: did not receive the expected TransportDirective.Message or TransportDirective.Handshake byte marker");
                }

                // The length comes from bytes 1 to 4; for example, a 300-byte payload has length
                // bytes 2C 01 00 00 on a little-endian machine.
                length = BitConverter.ToInt32(headerBuffer, 1);
                buffer = new byte[length];
                int readSize = TransportHelper.ReadBytes(_clientStream, buffer, length);

                // Raised for every received frame, before the payload read result is checked.
                SocketReceivedEvent?.Invoke(this, new EventArgs());

                if (readSize == -1)
                {
                    Disconnect(true);
                    return;
                }

                if (_cancelToken.IsCancellationRequested)
                {
                    return;
                }

                if (directive == TransportDirective.Message)
                {
                    //parse the message
                    _inbox.Post(new InboxItem { Bytes = buffer });
                }
                else if (directive == TransportDirective.Handshake)
                {
                    // An empty handshake payload is treated as a request to send the handshake
                    // again.
                    if (buffer.Length == 0)
                    {
                        SendHandshake();
                    }
                    else
                    {
                        HandshakeResponse = HandshakeResponse.Deserialize(buffer);
                        // A negotiated API above zero means success; zero or less means the server
                        // rejected the handshake and HandshakeResponse.Error holds the reason.
                        if (HandshakeResponse.NegotiatedAPI > 0)
                        {
                            NegotiatedAPI = HandshakeResponse.NegotiatedAPI;
                            _serverSingletonsServices = HandshakeResponse.ServiceSingletons;
                            if (!_handshakeTaskResult.Task.IsCompleted)
                            {
                                // Setting _isConnected before the event and the result means
                                // IsConnected is already true inside ConnectionChangedEvent
                                // handlers and after Connect returns.
                                _isConnected = true;
                                //client waits until handshake is complete to send the connected state so timing is clear
                                //which indicates APIs can be called
                                ConnectionChangedEvent?.Invoke(this, Remoting.ConnectionState.Connected);
                                _handshakeTaskResult.SetResult(HandshakeResponse);
                            }
                        }
                        else
                        {
                            if (!_handshakeTaskResult.Task.IsCompleted)
                            {
                                // Failing the handshake also returns, ending the reader loop.
                                _handshakeTaskResult.SetException(new Exception(HandshakeResponse.Error));
                                return;
                            }
                        }
                    }
                }
            }
        }

        private void SendHandshake()
        {
            var hs = new HandshakeRequest
            {
                AppVersion = _apiInfo.AppVersion,
                PeerDescription = _apiInfo.Description,
                APIVersion = _apiInfo.APIVersion,
                LowestAPIVersion = _apiInfo.LowestAPIVersion
            };
            // Handshakes go through the outbox like messages, so they are written only once
            // MessageSender is running.
            _outbox.Post(new OutboxItem(hs.Serialize(), TransportDirective.Handshake));
        }

        /// <summary>
        /// called from remote objects
        /// </summary>
        /// <param name="message"></param>
        public void SendMessageAsync(Message message)
        {
            if (!IsConnected)
            {
                throw new NotConnectedException("Remoting TCP Client not connected", _host, _port, message);
            }
            // Uses the serializer for the API version negotiated in the handshake; an unknown
            // version makes GetSerializer throw.
            var serializer = _contractHelper.GetSerializer(NegotiatedAPI);

            TraceMessage?.Invoke(message);
            _outbox.Post(new OutboxItem(message.Serialize(serializer), TransportDirective.Message));
        }

        /// <summary>
        /// will process all the received messages, deserialize each message and hand it
        /// to the registered services waiting for it, reporting any errors to the user
        /// </summary>
        async Task MessageProcessor()
        {
            Thread.CurrentThread.Name = "Remoting/TcpClient/InboxProcessor";
            // A local copy of the token, so a later Connect that replaces _cancelToken still stops
            // this loop through the old token's cancellation.
            var cancelToken = _cancelToken.Token;
            try
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    var inboxItem = await _inbox.ReceiveAsync(cancelToken);
                    try
                    {
                        // Looked up per message, so it follows NegotiatedAPI if a new handshake
                        // changes it.
                        var serializer = _contractHelper.GetSerializer(NegotiatedAPI);
                        var message = Message.Deserialize(serializer, inboxItem.Bytes);
                        if (message != null)
                        {
                            TraceMessage?.Invoke(message);
                            try
                            {
                                List<Remotable> services = null;
                                lock (_services)
                                {
                                    if (_services.TryGetValue(message.Contract, out var weakServiceList))
                                    {
                                        // Collected Remotables are filtered out here but their
                                        // dead references stay in the list.
                                        services = weakServiceList.Select(ws =>
                                        {
                                            ws.TryGetTarget(out var svc);
                                            return svc;
                                        }).Where(svc => svc != null).ToList();
                                    }
                                }

                                if (services != null && services.Any())
                                {
                                    bool handled = false;
                                    // Messages with the default type and event invocations go to
                                    // every live service for the contract; other types go only to
                                    // services that report they are waiting for this message.
                                    var foundServices = services.Where(s => message.Type == default(MessageType) || message.Type == MessageType.InvokeEvent || s.IsWaitingForMessage(message));
                                    foreach (var svc in foundServices)
                                    {
                                        handled = true;
                                        svc.ReceivedMessage(message);
                                    }

                                    if (!handled)
                                    {
                                        // Thrown into the catch below and reported through
                                        // ContextExceptionEvent, so the loop keeps running.
                                        throw new Exception($"Could not find service handler for {message.MessageID}, message function {message.FunctionName}, contract {message.Contract}");
                                    }
                                }
                                else
                                {
                                    // An event with no live receiver makes the client ask the
                                    // server to unsubscribe; if not connected, SendMessageAsync
                                    // throws and the catch below reports it.
                                    if (message.Type == MessageType.InvokeEvent)
                                    {
                                        //if we do not have any remotables to accept this event, then send the server an unsubscribe request
                                        var unscribeMessage = new Message(MessageType.EventUnscubscribe, message.Contract, message.FunctionName, new object[0]);
                                        SendMessageAsync(unscribeMessage);
                                    }
                                }

                                //for incoming calls from server
                                MessageReceivedEvent?.Invoke(message);
                            }
                            catch (Exception ex)
                            {
                                //this is a call from server the context of this might
                                //just be lost to the caller, so dispatch is not required here
                                InvokeContextExceptionEvent(ex);
                            }
                        }
                        else
                        {
                            // The raw payload is included as Base64 so the undecodable bytes can
                            // be inspected.
                            InvokeContextExceptionEvent(new Exception("Null message deserialization: " + Convert.ToBase64String(inboxItem.Bytes)));
                        }
                    }
                    catch (Exception ex) //deserialze ex block
                    {
                        InvokeContextExceptionEvent(ex);
                    }                    
                }
            }
            catch (OperationCanceledException)
            {
                //signal to stop
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The message sender will copy the message into a byte array and write
        /// directly out into the network stream, any error is reported to the user
        /// and causes the client to disconnect
        /// Messages are enqueued on the outbox
        /// </summary>
        async Task MessageSender()
        {
            Thread.CurrentThread.Name = "Remoting/TcpClient/OutboxSender";
            // Local token copy, for the same reason as in MessageProcessor.
            var cancelToken = _cancelToken.Token;
            try
            {
                while(!cancelToken.IsCancellationRequested)
                {                    
                    var o = await _outbox.ReceiveAsync(cancelToken);
                    try
                    {
                        if (_clientStream != null)
                        {
                            // Writes the 5-byte header, then the payload, then flushes, so each
                            // frame matches what ReadMessages expects.
                            var bytes = new byte[HEADER_SIZE];
                            bytes[0] = (byte)o.Directive;
                            BitConverter.GetBytes(o.Bytes.Length).CopyTo(bytes, 1);

                            _clientStream?.Write(bytes, 0, HEADER_SIZE);

                            _clientStream?.Write(o.Bytes, 0, o.Bytes.Length);
                            _clientStream?.Flush();
                        }
                        else
                        {
                            // After an explicit disconnect the item is dropped; otherwise it is
                            // requeued and the socket is reconnected before the next pass.
                            if (!_wasDisconnected) //don't reset connection once closed successfully, dispatch thread might get to here
                            {
                                _outbox.Post(o);
                                ResetConnection();
                            }
                        }
                    }
                    catch (Exception ex) when (ex.GetType() != typeof(OperationCanceledException))
                    {
                        // Any write failure is reported, then a forced disconnect and return end
                        // this sender loop.
                        InvokeContextExceptionEvent(ex);

                        if (!_wasDisconnected)
                        {
                            Disconnect(true);
                            return;
                        }
                    }
                }
                    
            }
            catch (OperationCanceledException)
            {
                //story for exiting the dispatcher thread, not sure if we need to propagate this...
            }
        }

        public void Disconnect()
        {
            Disconnect(false);
        }

        /// <summary>
        /// Idempotent: only the first call after a connect does anything; a forceful call raises
        /// Disconnected, a normal one raises Closed.
        /// </summary>
        void Disconnect(bool wasForceful)
        {
            if (!_isConnected)
            {
                return;
            }

            _isConnected = false;
            _wasDisconnected = true;

            try
            {
                // Nulling the stream together with _wasDisconnected makes MessageSender drop later
                // outbox items instead of reconnecting.
                _clientStream?.Dispose();
                _clientStream = null;
            }
            catch { }

            ConnectionChangedEvent?.Invoke(this, wasForceful ? Remoting.ConnectionState.Disconnected : Remoting.ConnectionState.Closed);
        }

        /// <summary>
        /// Disposes threads etc.
        /// </summary>
        public void Dispose()
        {
            // A cancelled token is taken as already disposed. Connect also cancels the old token,
            // but it replaces it straight away.
            if (_cancelToken.IsCancellationRequested)
            {
                return;
            }

            // Completing the blocks and cancelling the token ends all three loops before the final
            // Disconnect.
            _inbox.Complete();
            _outbox.Complete();
            _messageDispatcherQueue.Complete();
            _cancelToken.Cancel();
            Disconnect();
        }

        public void UnregisterRemotable(Remotable service)
        {
            lock (_services)
            {
                if (_services.TryGetValue(service.ContractID, out var serviceList))
                {
                    // Removes only the first live reference to this instance; references to
                    // collected Remotables are left in place.
                    var index = serviceList.FindIndex(wsr =>
                    wsr.TryGetTarget(out var svc) && svc == service);
                    if (index >= 0)
                    {
                        serviceList.RemoveAt(index);
                    }

                    // The contract entry is dropped once its list is empty, so MessageProcessor
                    // then treats events for it as having no receiver.
                    if (serviceList.Count == 0)
                    {
                        _services.Remove(service.ContractID);
                    }
                }
                return;
            }
        }

        public void RegisterRemotable(Remotable service)
        {
            lock (_services)
            {
                if (!_services.TryGetValue(service.ContractID, out var serviceList))
                {
                    serviceList = new List<WeakReference<Remotable>>();
                    _services.Add(service.ContractID, serviceList);                    
                }
                // A weak reference keeps registration from keeping the Remotable alive; the same
                // instance registered twice gets two entries.
                serviceList.Add(new WeakReference<Remotable>(service));
            }
        }
    }
}
