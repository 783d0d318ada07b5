using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Threading;
using aka;
using App.Metrics;
using Caching;
using DeviceDiscovery;
using FileWatch;
using Seldevel.PacketGenerator;

namespace IcmpSockets {
    /// <summary>
    /// Sends ICMP echo requests from one queue and matches replies back to them by identifier and
    /// sequence. It runs on four long-lived threads: one sender, an IPv4 receiver, an IPv6 receiver
    /// and a timeout watcher. Each request completes exactly once, through PacketCompleted, as
    /// either a reply or a timeout.
    /// </summary>
    public class PacketEngine : IPacketGenerator {
        public const string ProviderName = "IcmpSocketsManaged";

        private decimal _timeout;
        public decimal Timeout { get => _timeout; set => _timeout = value; }

        private System.Action _beforeSend;
        public System.Action OnBeforeSend { get => _beforeSend; set => _beforeSend = value; }

        // The next sequence number we should use when sending a packet.
        private ushort _sequence;

        // Our process id which we use to identify the packets we've send out on the wire
        private ushort _processId;

        private static int _engineCount;

        /// <summary>
        /// True once more than 10 requests are queued and not yet taken by the sender.
        /// </summary>
        public bool HasBacklog
           => _outgoing.Count > 10;

        private ExceptionMessageHandler _errorHandler;
        public event ExceptionMessageHandler OnErrorException {
            add {
                ExceptionMessageHandler initial = _errorHandler;
                ExceptionMessageHandler introduced;

                // Lock-free subscribe: if another thread swapped the delegate between the read and
                // the exchange, retry against the value it stored.
                do {
                    introduced = initial;
                    var result = (ExceptionMessageHandler)Delegate.Combine(introduced, value);
                    initial = Interlocked.CompareExchange(ref _errorHandler, result, introduced);
                } while (initial != introduced);
            }

            remove {
                ExceptionMessageHandler initial = _errorHandler;
                ExceptionMessageHandler introduced;

                // Same retry loop for unsubscribe, so concurrent add and remove calls never lose a
                // handler.
                do {
                    introduced = initial;
                    var result = (ExceptionMessageHandler)Delegate.Remove(introduced, value);
                    initial = Interlocked.CompareExchange(ref _errorHandler, result, introduced);
                } while (initial != introduced);
            }
        }

        private EventHandler<PacketInformation> _packetCompleted;
        public event EventHandler<PacketInformation> PacketCompleted {
            add {
                EventHandler<PacketInformation> initial = _packetCompleted;
                EventHandler<PacketInformation> introduced;

                do {
                    introduced = initial;
                    var result = (EventHandler<PacketInformation>)Delegate.Combine(introduced, value);
                    initial = Interlocked.CompareExchange(ref _packetCompleted, result, introduced);
                } while (initial != introduced);
            }

            remove {
                EventHandler<PacketInformation> initial = _packetCompleted;
                EventHandler<PacketInformation> introduced;

                do {
                    introduced = initial;
                    var result = (EventHandler<PacketInformation>)Delegate.Remove(introduced, value);
                    initial = Interlocked.CompareExchange(ref _packetCompleted, result, introduced);
                } while (initial != introduced);
            }
        }

        // A thread-safe BlockingCollection where the threads being able to send packets can add
        // packets to be sent. And where we consume packets to be sent.
        private BlockingCollection<PacketInformation> _outgoing = new BlockingCollection<PacketInformation>();

        // Our hash of packets that we're still waiting on replies for that maps them
        // to the ICMP sequence numbers
        private ConcurrentDictionary<ushort, PacketInformation> _pending =
            new ConcurrentDictionary<ushort, PacketInformation>();
        private CancellationTokenSource _cancellation = new CancellationTokenSource();
        private CancellationToken _token;

        // Our ipv4 socket -- we use just one for all targets
        private Socket _socketV4;   // ICMPv4

        // Our ipv6 socket, for all IPv6 targets
        private Socket _socketV6;                            // ICMPv6

        // The receiving threads' sockets, closed on Stop to end their blocking reads
        private Socket _receiverV4, _receiverV6;
        /// <summary>
        /// Wakes the timeout watcher when a packet is sent or on Stop, so it recomputes its next
        /// deadline.
        /// </summary>
        private readonly AutoResetEvent _timeoutSignal = new AutoResetEvent(false);
        private AutoResetEvent _probeSignal = new AutoResetEvent(false);

        // Once we attempt to bind it to an interface, we store it here
        private List<InterfaceSockets> _interfaces = new List<InterfaceSockets>();
        private byte[] _routeProbe;

        // On true once we've started our threads etc.
        private bool _started;

        public PacketEngine() {
        }

        /// <summary>
        /// Safe to call again after Stop, because a cancelled token source and a completed queue
        /// are replaced before the token is read.
        /// </summary>
        public void Start() {
            _started = true;
            if (_cancellation.IsCancellationRequested)
                _cancellation = new CancellationTokenSource();
            if (_outgoing.IsAddingCompleted)
                _outgoing = new BlockingCollection<PacketInformation>();
            _token = _cancellation.Token;

            // each engine of the process its own identifier, so that engines do not take each other's replies
            _processId = (ushort)(Process.GetCurrentProcess().Id + Interlocked.Increment(ref _engineCount));
            // Identifier 0 and sequence 0 are never matched: sequences handed out by SendLoop run
            // 1..65535, so replies to this probe are ignored.
            _routeProbe = new IcmpPackets.IcmpPacket() { Type = IcmpPackets.IcmpType.EchoRequest,
                                                         Code = 0,
                                                         Identifier = 0,
                                                         Sequence = 0,
                                                         Payload = new byte[1] }.ToBytes();

            // Start our threads
            Task.Factory.StartNew(RunV4Receiver, TaskCreationOptions.LongRunning); // ipv4 receiver
            Task.Factory.StartNew(RunV6Receiver, TaskCreationOptions.LongRunning); // ipv6 receiver
            Task.Factory.StartNew(RunSender, TaskCreationOptions.LongRunning); // ipv4 & ipv6 sender
            Task.Factory.StartNew(RunTimeoutWatcher, TaskCreationOptions.LongRunning); // timeout checker
        }
        public void EnsureStarted() {
            if (!_started)
                Start();
        }
        /// <summary>
        /// Order matters: CompleteAdding ends the sender's enumeration, the Set wakes a watcher
        /// blocked with no deadline, and closing the receivers makes their blocking ReceiveFrom
        /// throw. That exception is reported through OnErrorException.
        /// </summary>
        public void Stop() {
            // Not running
            if (!_started)
                return;

            // We're done
            _started = false;

            // Tell the blocking collection to abort
            _outgoing.CompleteAdding();

            // Stop our threads
            _cancellation.Cancel();
            _timeoutSignal.Set();
            _receiverV4?.Close();
            _receiverV6?.Close();
        }

        // Gets a network interface object by its id
        public InterfaceSockets GetChannel(string id) {
            // Find the NI
            var ni = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Id == id);
            if (ni == null)
                throw new Exception(Messages2.IJ() + id);

            // Already bound
            var socket = _interfaces.FirstOrDefault(a => a.MatchesInterfaceId(id));
            if (socket == null) {
                socket = new InterfaceSockets(ni);
                _interfaces.Add(socket);
            }

            return socket;
        }

        /// <summary>
        /// Requests are checked and queued one at a time, so a throw leaves the earlier ones
        /// already queued. Adding after Stop throws from the BlockingCollection.
        /// </summary>
        public void SendPackets(params PacketInformation[] packetRequests) {
            foreach (var packetRequest in packetRequests) {
                switch (packetRequest.TargetAddress.AddressFamily) {
                    case AddressFamily.InterNetwork:
                        // 28 = 20-byte IPv4 header + 8-byte ICMP header. The payload is PacketSize
                        // - 28, so 64 gives 36 bytes.
                        if (packetRequest.PacketSize < 28)
                            throw new ArgumentException(Messages2.Ij() + 28);
                        break;

                    case AddressFamily.InterNetworkV6:
                        break;

                    default:
                        throw new ArgumentException(Messages2.IK()
                            + packetRequest.TargetAddress.AddressFamily.ToString()
                            + Messages2.Ik());
                }

                _outgoing.Add(packetRequest);
            }
        }

        /// <summary>
        /// Each pass times out every pending entry whose deadline has passed, then sleeps until the
        /// nearest remaining deadline. Entries with a zero TimeoutTimestamp are skipped.
        /// </summary>
        private void WatchTimeouts() {
            Logger.Log(Messages2.IL());

            var b = new ManualResetEventSlim();

            while (!_token.IsCancellationRequested) {
                var remove = new List<ushort>();
                var now = Clock2.GetTimestamp();
                long next = long.MaxValue;

                foreach (var p in _pending) {
                    var nextTimestamp = p.Value.TimeoutTimestamp;
                    if (nextTimestamp != 0) {
                        if (nextTimestamp <= now)
                            remove.Add(p.Key);
                        else if (nextTimestamp < next)
                            next = nextTimestamp;
                    }
                }

                foreach (var rem in remove) {
                    PacketInformation item = null;
                    // The receiver may remove the same sequence first. Only the thread that wins
                    // TryRemove reports the packet.
                    if (_pending.TryRemove(rem, out item)) {
                        // Signal it was a timeout; don't set the replied address or replied timestamp
                        item.SetDidTimeout();
                        _packetCompleted?.Invoke(this, item);
                    }
                }

                if (next > now) {
                    // We don't yet have any timeouts, so wait until we get one or we're done
                    if (next == long.MaxValue) {
                        // Nothing is timed yet, so wait without limit until a send or Stop sets
                        // the signal.
                        _timeoutSignal.WaitOne();
                    }
                    else {
                        // Sleep until we have to wake up to check for timeouts
                        var ms = next - now;

                        // 500000 ticks is 50 ms. Shorter gaps are waited out as a flat 50 ms on an
                        // event no one sets, so a new send cannot end this wait early.
                        if (ms < 500000) {
                            // Need to use the other mechanism as it can wait for such short periods
                            b.Wait(TimeSpan.FromTicks(500000));
                        }
                        else {
                            var ts = TimeSpan.FromTicks(ms);
                            _timeoutSignal.WaitOne(ts);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Offset of the ICMP header we sent within a received IPv4 datagram. An echo reply has a
        /// 20-byte IP header before it. An error message adds its own 8-byte ICMP header and the
        /// 20-byte embedded original IP header: 20 + 8 + 20 = 48.
        /// </summary>
        private short HeaderLength(IcmpPackets.IcmpType type) {
            switch (type) {
                case IcmpPackets.IcmpType.EchoReply:
                case IcmpPackets.IcmpType.EchoRequest:
                case IcmpPackets.IcmpType.TimestampRequest:
                case IcmpPackets.IcmpType.TimestampReply:
                case IcmpPackets.IcmpType.InformationRequest:
                case IcmpPackets.IcmpType.InformationReply:
                    return 20;

                case IcmpPackets.IcmpType.DestinationUnreachable:
                case IcmpPackets.IcmpType.SourceQuench:
                case IcmpPackets.IcmpType.Redirect:
                case IcmpPackets.IcmpType.TimeExceeded:
                case IcmpPackets.IcmpType.ParameterProblem:
                    return 48;

                default:
                    return 48;
            }
        }

        /// <summary>
        /// Raw ICMPv6 receives carry no IP header, so an echo reply starts at 0. Time Exceeded adds
        /// its 8-byte header and the 40-byte embedded IPv6 header = 48.
        /// </summary>
        private short HeaderLength(IcmpPackets.Icmpv6Type type) {
            switch (type) {
                case IcmpPackets.Icmpv6Type.TimeExceeded:
                    return 48;

                case IcmpPackets.Icmpv6Type.EchoRequest:
                case IcmpPackets.Icmpv6Type.EchoReply:
                    return 0;

                default:
                    return 48;
            }
        }

        private void ProcessReceived(byte[] data, int len, IPAddress address) {
            try {
                var ts = Clock2.GetTimestamp();
                short headerlen = 0;
                if (address.AddressFamily == AddressFamily.InterNetwork) {
                    // The first byte contains the version and ihl etc
                    if (len <= 20)
                        return;

                    // Byte 20 is the ICMP type only when the IPv4 header has no options. The len
                    // check above guarantees the index exists.
                    var temptype = (IcmpPackets.IcmpType)data[20];
                    switch (temptype) {
                        case IcmpPackets.IcmpType.EchoReply:
                        case IcmpPackets.IcmpType.TimeExceeded:
                            // Depends on the v4 header format which can have
                            // a variable length header (but usually 20 bytes (don't care about
                            // ip options per se)
                            headerlen = HeaderLength(temptype);
                            break;
                        default:
                            return;
                    }
                }
                else if (address.AddressFamily ==
                         AddressFamily.InterNetworkV6) {
                    // ipv6 receive -- straight icmp
                    if (len < 1)
                        return;
                    var temptype = (IcmpPackets.Icmpv6Type)data[0];
                    if ((temptype != IcmpPackets.Icmpv6Type.EchoReply) && (temptype != IcmpPackets.Icmpv6Type.TimeExceeded))
                        return;

                    headerlen = HeaderLength(temptype);
                }
                else
                    return;

                // Have to have received at least the headerlen
                if (len < (headerlen + 8))
                    return;

                // What ever type of packet we got, the ID and SEQ are in the same place, starting at
                // 'headerlen' bytes in
                var id = BitConverter.ToUInt16(data, headerlen + 4);
                // For Time Exceeded this reads the echo request embedded in the error, so hop
                // replies match the original sequence.
                var seq = BitConverter.ToUInt16(data, headerlen + 6);

                // Is it our process id?
                if (id != _processId)
                    return;

                // We did!  Was it one of ours, that we're still waiting for?
                PacketInformation packetInfo = null;
                if (_pending.TryRemove(seq, out packetInfo)) {
                    // Yes!  Remember when it was received and report it
                    packetInfo.SetDidReplyAtTimestamp(ts);
                    packetInfo.SetReplyAddress(address);
                    _packetCompleted?.Invoke(this, packetInfo);
                }
            }
            catch (Exception e) {
                // Reported rather than thrown, so one malformed datagram does not end the receive
                // loop.
                _errorHandler?.Invoke(e, null);
            }
        }

        private void SendLoop() {
            // Either socket may be null if creation failed. Sends on that family then fail per
            // packet and are reported.
            _socketV4 = CreateV4Socket();
            if (_socketV4 != null)
                _socketV4.Blocking = true;

            _socketV6 = CreateV6Socket();
            if (_socketV6 != null)
                _socketV6.Blocking = true;

            // Process packets to be sent from the available queue
            try {
                foreach (var packetRequest in _outgoing.GetConsumingEnumerable()) {
                    // Only this thread touches _sequence. Values run 1..65535 and 0 is skipped.
                    // After 65535 sends a number is reused, and TryAdd rejects it if the earlier
                    // packet is still pending.
                    var icmpseq = ++_sequence;
                    if (_sequence == ushort.MaxValue)
                        _sequence = 0;

                    switch (packetRequest.TargetAddress.AddressFamily) {
                        case AddressFamily.InterNetwork:
                            SendV4(packetRequest, icmpseq);
                            break;

                        case AddressFamily.InterNetworkV6:
                            SendV6(packetRequest, icmpseq);
                            break;

                        default:
                            _errorHandler?.Invoke(new Exception(Messages2.Il()
                                + packetRequest.TargetAddress.AddressFamily.ToString())
                             , null);
                            break;
                    }
                }
            }
            catch (OperationCanceledException) {
            }
        }

        private void ReceiveV4() {
            try {
                // A null socket makes Bind throw, which is reported and ends this thread.
                var socket = _receiverV4 = CreateV4Socket();

                socket.Bind(new IPEndPoint(IPAddress.Any, 0));
                var remote = (EndPoint)new IPEndPoint(IPAddress.None, 0);
                var b = new byte[1024];

                // Cancellation is only seen between datagrams. Stop relies on closing the socket
                // to break a blocked read.
                while (!_token.IsCancellationRequested) {
                    // Read (all) the pending bytes from the socket and process them
                    var len = socket.ReceiveFrom(b, ref remote);
                    ProcessReceived(b, len, ((IPEndPoint)remote).Address);
                }
            }
            catch (Exception e) {
                // We're done
                _errorHandler?.Invoke(e, Messages2.IM());
            }
        }

        private void ReceiveV6() {
            try {
                var socket = _receiverV6 = CreateV6Socket();

                // We must first bind the socket to a neutral/0 port
                socket.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));
                var remote = (EndPoint)new IPEndPoint(IPAddress.IPv6Any, 0);
                // Datagrams longer than 1024 bytes do not fit this buffer.
                var b = new byte[1024];

                while (!_token.IsCancellationRequested) {
                    // Read (all) the pending bytes from the socket and process them
                    var len = socket.ReceiveFrom(b, ref remote);
                    ProcessReceived(b, len, ((IPEndPoint)remote).Address);
                }
            }
            catch (Exception e) {
                // We're done
                _errorHandler?.Invoke(e, Messages2.Im());
            }
        }

        private Socket CreateV4Socket() {
            try {
                // You can't create the RAW socket on osx, so a datagram socket is used there

                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    return new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp);

                // Raw sockets usually need elevated rights. Failure is reported and yields null.
                return new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
            }
            catch (Exception e) {
                _errorHandler?.Invoke(e, Messages2.IN());
                return null;
            }
        }

        private Socket CreateV6Socket() {
            try {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                    return new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.IcmpV6);

                return new Socket(AddressFamily.InterNetworkV6, SocketType.Raw, ProtocolType.IcmpV6);
            }
            catch (Exception e) {
                _errorHandler?.Invoke(e, Messages2.In());
                return null;
            }
        }

        private void SendV4(PacketInformation packetRequest, ushort icmpseq) {
            try {
                // Determine which socket to use, which depends on what network interface
                // is selected, or the system default if certain NI's are requested
                var socket = _socketV4;
                if (!string.IsNullOrEmpty(packetRequest.NetworkInterface)
                 && (packetRequest.NetworkInterface != Messages2.IO())) {
                    var i = this.GetChannel(packetRequest.NetworkInterface);
                    socket = i.GetSocket(AddressFamily.InterNetwork);
                }

                if (socket == null)
                    throw new Exception(Messages2.Io());

                // Spaces pad the IP datagram to exactly PacketSize bytes.
                var icmpPacket =
                    new IcmpPackets.IcmpPacket() {
                        Type = IcmpPackets.IcmpType.EchoRequest,
                        Code = 0,
                        Identifier = _processId,
                        Sequence = icmpseq,
                        Payload =
                            Enumerable.Repeat((byte)' ',
                                              packetRequest.PacketSize - 28).ToArray()
                    };

                var icmpData = icmpPacket.ToBytes();

                // Registered before sending so that a fast reply already finds its entry.
                if (!_pending.TryAdd(icmpseq, packetRequest))
                    throw new Exception(Messages2.IP());

                // On Unix, a target probe is preceded by a TTL-1 probe whose reply is ignored. The
                // 30 ms wait gives it time to go out.
                if (Platform.IsUnix()
                 && packetRequest.IsTargetProbe) {
                    // Need to send a preliminary probe to set the route
                    socket.Ttl = 1;
                    socket.SendTo(_routeProbe, new IPEndPoint(packetRequest.TargetAddress, 0));
                    _probeSignal.WaitOne(30);
                }

                socket.Ttl = (short)packetRequest.Hop;
                packetRequest.SetSentNow();
                // Set after SetSentNow so the watcher sees the new deadline.
                _timeoutSignal.Set(); // Notify the timeout thread that it needs to watch this packet
                socket.SendTo(icmpData, new IPEndPoint(packetRequest.TargetAddress, 0));
            }
            catch (SocketException se) {
                // Socket errors are not reported, and the packet stays in the pending map.
                var err = se.SocketErrorCode;
            }
            catch (Exception e) {
                _errorHandler?.Invoke(e, packetRequest.CollectorID);
            }
        }

        private void SendV6(PacketInformation packetRequest, ushort icmpseq) {
            try {
                // Determine which socket to use, which depends on what network interface
                // is selected, or the system default if certain NI's are requested
                var socket = _socketV6;
                if (!string.IsNullOrEmpty(packetRequest.NetworkInterface)
                 && (packetRequest.NetworkInterface != Messages2.IO())) {
                    var i = this.GetChannel(packetRequest.NetworkInterface);
                    socket = i.GetSocket(AddressFamily.InterNetworkV6);
                }

                if (socket == null)
                    throw new Exception(Messages2.Ip());

                var icmpPacket = new IcmpPackets.Icmpv6Packet() {
                    Type = IcmpPackets.Icmpv6Type.EchoRequest,
                    Code = 0,
                    Identifier = _processId,
                    Sequence = icmpseq,
                    Payload = PayloadBuilder.Build(packetRequest.PacketSize - 48,
                                               packetRequest.Cargo)
                };

                var icmpData = icmpPacket.ToBytes();

                if (!_pending.TryAdd(icmpseq, packetRequest))
                    throw new Exception(Messages2.IP());

                // On an IPv6 socket, Ttl sets the hop limit.
                socket.Ttl = (short)packetRequest.Hop;
                packetRequest.SetSentNow();
                _timeoutSignal.Set(); // Notify the timeout thread that it needs to watch this packet
                socket.SendTo(icmpData, new IPEndPoint(packetRequest.TargetAddress, 0));
            }
            catch (Exception e) {
                _errorHandler?.Invoke(e, packetRequest.CollectorID);
            }
        }
        private void RunV4Receiver() {
            // OnBeforeSend runs on each receiver and sender thread before its loop, but not on the
            // timeout watcher.
            OnBeforeSend?.Invoke();
            ReceiveV4();                       // This is the icmp-ipv4 receiving thread
        }
        private void RunV6Receiver() {
            OnBeforeSend?.Invoke();
            ReceiveV6();                       // The icmp-ipv6 receiving thread
        }

        private void RunSender() {
            OnBeforeSend?.Invoke();
            SendLoop();                // The icmpv4/6 sender thread
        }
        private void RunTimeoutWatcher() {
            WatchTimeouts();                       // The bit that watches for timeout packets
        }

        private class SentProbe {
            public long SentTimestamp { get; private set; }
            public byte[] Payload { get; private set; }
            public EndPoint Destination { get; private set; }

            public SentProbe(long sentTimestamp, EndPoint destination, byte[] payload) {
                SentTimestamp = sentTimestamp;
                Payload = payload;
                Destination = destination;
            }
        }
    }
}
