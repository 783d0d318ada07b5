/*
 * Sends ICMP and ICMPv6 echo requests over native sockets with a per-packet TTL or hop limit, and
 * reports each request once, as either replied or timed out. SendPackets checks each request and
 * queues it in pendingPackets. The sender task gives it a sequence number, stores it in
 * ConcurrentDictonary and sends it. Receiver tasks push raw replies into receivedPackets, and the
 * matcher reads their identifier and sequence to complete the stored packet. A monitor task
 * completes packets past their deadline, and the sender signals wqEvent to wake it. Start must run
 * before SendPackets, because it opens the sockets and sets the availability flags that
 * SendPackets checks.
 */
using Caching;
using DeviceDiscovery;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.PacketGenerator;

namespace IcmpSockets
{
    /// <summary>
    /// Implements IPacketGenerator using one IPv4 and one IPv6 native handle, which are shared by
    /// the sender and the receiver tasks.
    /// </summary>
    public class IcmpSocketClient : IPacketGenerator
    {
        /// <summary>
        /// ReopenIPv6Socket is the only user of this family value; on macOS it is a raw numeric
        /// family, otherwise InterNetworkV6.
        /// </summary>
        private static readonly AddressFamily ipAddressFamily = (Platform.IsMacOS() ? (AddressFamily)30 : AddressFamily.InterNetworkV6);
        /// <summary>
        /// On macOS the sockets are created as datagram ICMP sockets; on other platforms they are
        /// raw sockets.
        /// </summary>
        private static readonly SocketType socketType = (Platform.IsMacOS() ? SocketType.Dgram : SocketType.Raw);

        /// <summary>
        /// IsSocketValid uses this to test whether a Unix descriptor is still open; SetLastError
        /// lets the errno be read through Marshal.
        /// </summary>
        [DllImport("libc", EntryPoint = "fcntl", SetLastError = true)]
        private static extern int fcntl(IntPtr sockfd, FcntlCommand cmd);

        public const string ModuleName = "IcmpSocketsPInvoke";
        
        /// <summary>
        /// Unix errno values, compared against Marshal.GetLastWin32Error after a failed socket
        /// option call.
        /// </summary>
        private enum ErrnoValue
        {
            BadFileDescriptor = 9,
            InvalidArgument = 22,
            WouldBlock = 35
        }
        private enum FcntlCommand
        {
            GetFdFlags = 1
        }
        /// <summary>
        /// One raw reply as delivered by a receiver task, stamped with the clock time taken right
        /// after ReceiveFrom returned.
        /// </summary>
        private class ReceivedPacket
        {
            public ReceivedPacket(long timestamp, IPAddress sender, byte[] buffer)
            {
                Timestamp = timestamp;
                Buffer = buffer;
                Sender = sender;
            }

            public long Timestamp { get; private set; }

            public byte[] Buffer { get; private set; }

            public IPAddress Sender { get; private set; }
        }

        public decimal Ratio { get; set; }

        /// <summary>
        /// Invoked once at the start of each sender and receiver task, on that task's own thread,
        /// before its loop begins.
        /// </summary>
        public Action Callback { get; set; }

        public event EventHandler<PacketInformation> PacketCompleted;

        public event ExceptionMessageHandler ErrorRaised;

        public bool IsIPv4Available { get; private set; }

        public bool IsIPv6Available { get; private set; }

        // PacketInformations entering the Generator.
        BlockingCollection<PacketInformation> pendingPackets = new BlockingCollection<PacketInformation>();

        /// <summary>
        /// Reports busy once more than 10 packets are queued but not yet taken by the sender.
        /// </summary>
        public bool IsBusy
        {
            get { return pendingPackets.Count > 10 ? true : false; }
        }

        // Received replies waiting to be matched to the sent packets.
        BlockingCollection<ReceivedPacket> receivedPackets = new BlockingCollection<ReceivedPacket>();

        // Sent packets waiting for a reply, keyed by their sequence number.
        ConcurrentDictionary<ushort, PacketInformation> ConcurrentDictonary = new ConcurrentDictionary<ushort, PacketInformation>();

        // CancellationToken to cancel our tasks
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Copied from the current source in Start, so every task started by that call watches the
        /// same cancellation.
        /// </summary>
        CancellationToken _cancellationToken;

        /// <summary>
        /// Signalled after each successful send and by Stop, to wake MonitorTimeouts early from
        /// either of its waits on this event.
        /// </summary>
        private readonly AutoResetEvent wqEvent = new AutoResetEvent(false);

        /// <summary>
        /// Native socket handles. The Set and Reopen methods may replace them while sending, and
        /// the receivers read them on each ReceiveFrom call.
        /// </summary>
        IntPtr upRawICMP = IntPtr.Zero;
        IntPtr upRawICMPv6 = IntPtr.Zero;
        /// <summary>
        /// Nothing ever sets this event, so Wait(30) on it acts as a plain 30 ms pause between the
        /// probe and the real send.
        /// </summary>
        ManualResetEventSlim mrslDelayer = new ManualResetEventSlim();

        public IcmpSocketClient()
        {

        }



        /// <summary>
        /// Echo identifier for this process, written into every request and required on every reply
        /// that the matcher accepts.
        /// </summary>
        ushort msCorrelation;

        // PacketID's will be counted
        ushort nextPacketId;

        /// <summary>
        /// Fixed one-byte echo requests with identifier 0 and sequence 0, sent ahead of
        /// target-probe packets on Unix.
        /// </summary>
        byte[] probeHeaderIPv4, probeHeaderIPv6;
        bool isStarted;

        /// <summary>
        /// Can run again after Stop: a cancelled token source and completed collections are
        /// replaced, so the new tasks get fresh ones.
        /// </summary>
        public void Start()
        {
            this.isStarted = true;
            if (this._cancellationTokenSource.IsCancellationRequested)
                this._cancellationTokenSource = new CancellationTokenSource();
            if (this.pendingPackets.IsAddingCompleted)
                this.pendingPackets = new BlockingCollection<PacketInformation>();
            if (this.receivedPackets.IsAddingCompleted)
                this.receivedPackets = new BlockingCollection<ReceivedPacket>();

            this._cancellationToken = this._cancellationTokenSource.Token;
            // The process id truncated to 16 bits; for example, pid 70000 gives 70000 − 65536 =
            // 4464.
            this.msCorrelation = (ushort)Process.GetCurrentProcess().Id;


            this.probeHeaderIPv4 = new IcmpPackets.IcmpPacket { Type = IcmpPackets.IcmpType.EchoRequest, Code = 0, Identifier = 0, Sequence = 0, Payload = new byte[1] }.ToBytes();
            this.probeHeaderIPv6 = new IcmpPackets.Icmpv6Packet { Type = IcmpPackets.Icmpv6Type.EchoRequest, Code = 0, Identifier = 0, Sequence = 0, Payload = new byte[1] }.ToBytes();

            // On Windows, opening a managed socket first makes sure the socket layer is set up
            // before the native calls below.
            EnsureWinsockInitialized();
            try
            {
                upRawICMP = NativeSocket.CreateIcmpSocket(socketType);
                // Any handle above -1 counts as open. An AccessDenied SocketException leaves the
                // family unavailable instead of failing Start.
                IsIPv4Available = upRawICMP.ToInt64() > Convert.ToInt64(-1);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AccessDenied)
            {
                IsIPv4Available = false;
            }
            try
            {
                upRawICMPv6 = NativeSocket.CreateIcmpv6Socket(socketType);
                IsIPv6Available = upRawICMPv6.ToInt64() > Convert.ToInt64(-1);
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.AccessDenied)
            {
                IsIPv6Available = false;
            }


            // Reports packets whose reply did not arrive in time
            Task.Factory.StartNew(MonitorTimeouts, TaskCreationOptions.LongRunning);

            // Matches received replies to the sent packets and raises the events
            Task.Factory.StartNew(MatchResponses, TaskCreationOptions.LongRunning);

            // Receiving tasks - read the replies and hand them to the matching task
            if (this.IsIPv4Available)
                Task.Factory.StartNew(RunIPv4Receiver, TaskCreationOptions.LongRunning);

            if (this.IsIPv6Available)
                Task.Factory.StartNew(RunIPv6Receiver, TaskCreationOptions.LongRunning);

            // Sends the queued packets
            Task.Factory.StartNew(RunSender, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Idempotent: calls Start only when this instance is not already running.
        /// </summary>
        public void EnsureStarted()
        {
            if (!isStarted)
                Start();
        }

        // Stop the work.
        public void Stop()
        {
            if (!isStarted) return;

            isStarted = false;
            // Completing both collections ends the consuming loops of the matcher and the sender
            // once they are drained.
            this.receivedPackets.CompleteAdding();
            this.pendingPackets.CompleteAdding();

            this._cancellationTokenSource.Cancel();
            // Cancelling alone would not release MonitorTimeouts while it waits on wqEvent, so the
            // event is set as well.
            wqEvent.Set();
            NativeSocket.Close(this.upRawICMP);
            NativeSocket.Close(this.upRawICMPv6);
        }

        private void EnsureWinsockInitialized()
        {
            // Any failure of this warm-up socket is ignored; the later native calls report their
            // own errors.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                try
                {
                    using (Socket fixedWindowsEventLoop = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) { }
                }
                catch
                {
                }
        }

        /// <summary>
        /// Checks each request on its own, so a bad one is reported through ErrorRaised with its
        /// CollectorID and the rest are still queued.
        /// </summary>
        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var i in packetRequests)
                try
                {
                    switch (i.TargetAddress.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            if (this.IsIPv4Available != true)
                                throw new Exception(aka.Messages2.IPv4NotAvailable());
                            // 28 bytes is a 20-byte IPv4 header plus an 8-byte ICMP header;
                            // SendIPv4 subtracts the same amount to size the payload.
                            if (i.PacketSize < 28)
                                throw new ArgumentException(aka.Messages2.MinimumPacketSizeIPv4() + 28.ToString());
                            break;
                        case AddressFamily.InterNetworkV6:
                            if (this.IsIPv6Available != true)
                                throw new Exception(aka.Messages2.IPv6NotAvailable());
                            // 48 bytes is a 40-byte IPv6 header plus an 8-byte ICMPv6 header,
                            // which SendIPv6 subtracts in the same way.
                            if (i.PacketSize < 48)
                                throw new ArgumentException(aka.Messages2.MinimumPacketSizeIPv6() + 48.ToString());
                            break;
                        default:
                            throw new ArgumentException(aka.Messages2.UnsupportedAddressFamilyPrefix() + i.TargetAddress.AddressFamily.ToString() + aka.Messages2.UnsupportedAddressFamilySuffix());

                    }
                    this.pendingPackets.Add(i);


                }
                catch (Exception e)
                {
                    this.ErrorRaised?.Invoke(e, i.CollectorID);
                }
        }


        /// <summary>
        /// Repeatedly scans the pending map, completes expired packets, then waits until the
        /// soonest remaining deadline.
        /// </summary>
        void MonitorTimeouts()
        {
            FileWatch.Logger.Log(aka.Messages2.TimeoutMonitorStarted());
            var delayer = new ManualResetEventSlim();
            while (this._cancellationToken.IsCancellationRequested != true)
            {
                var weWillCollectThoseIDKeys = new List<ushort>();
                var weWillCheckThoseTimeouts = Clock2.GetTimestamp();
                var soonestTimeout = long.MaxValue;
                foreach (var i in this.ConcurrentDictonary)
                {
                    var packetsActualTimeout = i.Value.TimeoutTimestamp;
                    // A TimeoutTimestamp of 0 is skipped, so that packet is neither expired nor
                    // counted for the next wait.
                    if (packetsActualTimeout != 0)
                    {
                        if (packetsActualTimeout <= weWillCheckThoseTimeouts)
                        {
                            weWillCollectThoseIDKeys.Add(i.Key);
                            continue;
                        }
                        if (packetsActualTimeout < soonestTimeout)
                            soonestTimeout = packetsActualTimeout;
                    }
                }
                foreach (var i in weWillCollectThoseIDKeys)
                {
                    PacketInformation outvalue;
                    // TryRemove lets only one of this loop, the matcher and the sender's failure
                    // path complete a given packet, so a reply racing its timeout is reported
                    // once.
                    if (this.ConcurrentDictonary.TryRemove(i, out outvalue))
                    {
                        outvalue.SetDidTimeout();
                        if (this.PacketCompleted != null)
                            this.PacketCompleted(this, outvalue);
                    }
                }
                if (soonestTimeout <= weWillCheckThoseTimeouts)
                    continue;
                if (soonestTimeout == long.MaxValue)
                {
                    // With no deadline pending, waits without limit until a send or Stop sets
                    // wqEvent.
                    wqEvent.WaitOne();
                    continue;
                }
                var delayTimespan = (soonestTimeout - weWillCheckThoseTimeouts);
                // The gap is taken as TimeSpan ticks. Under 500000 ticks (50 ms), the loop sleeps
                // 50 ms on an event nothing sets, so near deadlines are polled at most every 50
                // ms.
                if (delayTimespan < 500000)
                    delayer.Wait(TimeSpan.FromTicks(500000));
                else
                {
                    // Longer gaps wait on wqEvent. For example, a deadline 2 s away waits up to 2
                    // s, but a new send wakes the loop earlier to rescan.
                    var delayActualTimespan = TimeSpan.FromTicks(delayTimespan);
                    wqEvent.WaitOne(delayActualTimespan);
                }

            }
        }
        /// <summary>
        /// Consumes pendingPackets until Stop completes it, sending each packet after setting its
        /// TTL or hop limit.
        /// </summary>
        void SendLoop()
        {
            FileWatch.Logger.Log(aka.Messages2.SenderStarted());
            try
            {
                var headerSize = 0;
                // successful holds the result of the TTL or hop-limit step and success the result
                // of the send step; the failure message uses successful to name the step that
                // failed.
                var successful = true;
                var success = true;
                foreach (var i in this.pendingPackets.GetConsumingEnumerable())
                {
                    // Sequence numbers run from 1 to 65535 and then wrap. When 65534 becomes 65535
                    // the counter is reset to 0, so the next packet gets 1 again, and 0 is never
                    // used.
                    var v = ++this.nextPacketId;
                    if (this.nextPacketId == 65535)
                        this.nextPacketId = 0;

                    // If a number is still waiting in the map after a full wrap, the new packet is
                    // reported as a duplicate and dropped, and the older packet is kept.
                    if (!this.ConcurrentDictonary.TryAdd(v, i))
                    {
                        this.ErrorRaised?.Invoke(new Exception(aka.Messages2.DuplicatePacketId()), i.CollectorID);
                        continue;
                    }

                    if (i.TargetAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        successful = this.SetTtlIPv4(i.Hop, ref headerSize);
                        if (successful) success = this.SendIPv4(i, v, ref headerSize);
                    }
                    else
                    {
                        successful = this.SetHopLimitIPv6(i.Hop, ref headerSize);
                        if (successful) success = this.SendIPv6(i, v, ref headerSize);
                    }

                    if (success && successful)
                    {
                        // Wakes the timeout monitor so that it sees the new deadline.
                        wqEvent.Set();
                        continue;
                    }
                    PacketInformation outValue;
                    if (this.ConcurrentDictonary.TryRemove(v, out outValue))
                    {
                        // After a failure headerSize holds the native error code, or -1 after an
                        // exception, and it is formatted into the reason.
                        var reason = string.Format(aka.Messages2.SendFailedFormat(), (successful ? aka.Messages2.SendStepName() : aka.Messages2.TtlStepName()), (i.TargetAddress.AddressFamily == AddressFamily.InterNetwork ? aka.Messages2.IPv4Label() : aka.Messages2.IPv6Label()), headerSize);
                        i.SetDidTimeout(reason);
                        this.PacketCompleted?.Invoke(this, i);
                    }

                }
            }
            catch (OperationCanceledException)
            {
            }
        }
        /// <summary>
        /// Builds an echo request with this process's identifier and sequence v, applies ToS and
        /// don't-fragment, then sends. Returns false with the error in headerSize.
        /// </summary>
        private bool SendIPv4(PacketInformation i, ushort v, ref int headerSize)
        {
            try
            {

                // For example, a PacketSize of 64 gives a 64 − 28 = 36-byte payload built from the
                // packet's Cargo.
                var ICdefaultheader = new IcmpPackets.IcmpPacket { Type = IcmpPackets.IcmpType.EchoRequest, Code = 0, Identifier = this.msCorrelation, Sequence = v, Payload = PayloadBuilder.Build(i.PacketSize - 28, i.Cargo) }.ToBytes();

                // For target probes on Unix, a TTL-1 probe with identifier 0 is sent first and the
                // TTL is then set back to Hop. The matcher does not pair the probe's reply with a
                // pending packet unless msCorrelation is also 0.
                if (Platform.IsUnix() && i.IsTargetProbe)
                {
                    var someAddressFamilyNumber = 0; this.SetTtlIPv4(1, ref someAddressFamilyNumber);
                    NativeSocket.SendTo(upRawICMP, probeHeaderIPv4, i.TargetAddress, AddressFamily.InterNetwork);
                    mrslDelayer.Wait(30);
                    this.SetTtlIPv4(i.Hop, ref someAddressFamilyNumber);
                }

                int typeOfService = i.ToS;
                NativeSocket.SetSocketOption(upRawICMP, SocketOptionLevel.IP, SocketOptionName.TypeOfService, ref typeOfService, sizeof(int));
                // The socket option holds the inverse of AllowFragmentation: 1 forbids
                // fragmenting.
                int dontFragment = i.AllowFragmentation ? 0 : 1;
                NativeSocket.SetSocketOption(upRawICMP, SocketOptionLevel.IP, SocketOptionName.DontFragment, ref dontFragment, sizeof(int));

                // The send time is stamped just before SendTo, so setting up options does not
                // count toward the measured round trip.
                i.SetSentNow();
                var success = NativeSocket.SendTo(upRawICMP, ICdefaultheader, i.TargetAddress, AddressFamily.InterNetwork);
                if (success == -1)
                {
                    headerSize = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                this.ErrorRaised?.Invoke(e, i.CollectorID);
                headerSize = -1;
                return false;
            }
        }

        /// <summary>
        /// Works like SendIPv4 with the IPv6 socket and a 48-byte deduction, but sets no ToS or
        /// don't-fragment options.
        /// </summary>
        bool SendIPv6(PacketInformation i, ushort v, ref int headerSize)
        {
            try
            {
                var ICdefaultheader = new IcmpPackets.Icmpv6Packet { Type = IcmpPackets.Icmpv6Type.EchoRequest, Code = 0, Identifier = this.msCorrelation, Sequence = v, Payload = PayloadBuilder.Build(i.PacketSize - 48, i.Cargo) }.ToBytes();

                if (Platform.IsUnix() && i.IsTargetProbe)
                {
                    var someAddressFamilyNumber = 0; this.SetHopLimitIPv6(1, ref someAddressFamilyNumber);

                    NativeSocket.SendTo(upRawICMPv6, probeHeaderIPv6, i.TargetAddress, AddressFamily.InterNetworkV6);
                    mrslDelayer.Wait(30);
                    this.SetHopLimitIPv6(i.Hop, ref someAddressFamilyNumber);
                }

                i.SetSentNow();
                var success = NativeSocket.SendTo(upRawICMPv6, ICdefaultheader, i.TargetAddress, AddressFamily.InterNetworkV6);
                if (success == -1)
                {
                    headerSize = Marshal.GetLastWin32Error();
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                this.ErrorRaised?.Invoke(e, i.CollectorID);
                headerSize = -1;
                return false;
            }
        }

        /// <summary>
        /// Sets the IPv4 TTL. On Unix, EINVAL or EBADF opens a new socket and tries once more;
        /// other errors try ReopenIPv4Socket and then recurse.
        /// </summary>
        private bool SetTtlIPv4(ushort m, ref int wL)
        {
            int size = m;
            var r = NativeSocket.SetSocketOption(upRawICMP, SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, ref size, sizeof(int));
            if (r == -1)
            {
                wL = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                if (Platform.IsUnix())
                {
                    if (wL == (int)ErrnoValue.InvalidArgument || wL == (int)ErrnoValue.BadFileDescriptor)
                    {
                        upRawICMP = NativeSocket.CreateIcmpSocket(socketType);
                        size = m;
                        return NativeSocket.SetSocketOption(upRawICMP, SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, ref size, sizeof(int)) != -1;
                    }
                    // ReopenIPv4Socket returns true only when the old handle was invalid and the
                    // new one is valid. With an open handle it returns false, which ends the
                    // recursion.
                    if (this.ReopenIPv4Socket(ref upRawICMP))
                    {
                        int j = 0;
                        return this.SetTtlIPv4(m, ref j);
                    }
                    return false;
                }
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same recovery steps as SetTtlIPv4, for the IPv6 socket.
        /// </summary>
        private bool SetHopLimitIPv6(ushort m, ref int wL)
        {
            int size = m;
            var r = NativeSocket.SetSocketOption(upRawICMPv6, SocketOptionLevel.IPv6, SocketOptionName.IpTimeToLive, ref size, sizeof(int));
            if (r == -1)
            {
                wL = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                if (Platform.IsUnix())
                {
                    if (wL == (int)ErrnoValue.InvalidArgument || wL == (int)ErrnoValue.BadFileDescriptor)
                    {
                        upRawICMPv6 = NativeSocket.CreateIcmpv6Socket(socketType);
                        size = m;
                        return NativeSocket.SetSocketOption(upRawICMPv6, SocketOptionLevel.IPv6, SocketOptionName.IpTimeToLive, ref size, sizeof(int)) != -1;
                    }
                    if (this.ReopenIPv6Socket(ref upRawICMPv6))
                    {
                        int j = 0;
                        return this.SetHopLimitIPv6(m, ref j);
                    }
                    return false;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blocks in ReceiveFrom and queues each reply together with its arrival time. Errors are
        /// reported without a CollectorID and the loop keeps going.
        /// </summary>
        void ReceiveIPv4()
        {
            FileWatch.Logger.Log(aka.Messages2.IPv4ReceiverStarted());
            while (this._cancellationToken.IsCancellationRequested != true)
            {
                try
                {
                    IPAddress remoteAddress;
                    var icmpResponse = new byte[1024];
                    var responseSize = NativeSocket.ReceiveFrom(this.upRawICMP, AddressFamily.InterNetwork, icmpResponse, out remoteAddress, out ushort remotePort);
                    var timestamp = Clock2.GetTimestamp();
                    // Checked after the call returns, so a reply that arrives after Stop is
                    // dropped rather than added to a completed collection.
                    if (this._cancellationToken.IsCancellationRequested)
                        break;
                    if (responseSize >= 0)
                    {
                        this.receivedPackets.TryAdd(new ReceivedPacket(timestamp, remoteAddress, icmpResponse));
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception e)
                {
                    this.ErrorRaised?.Invoke(e, null);
                }
            }
        }
        void ReceiveIPv6()
        {
            FileWatch.Logger.Log(aka.Messages2.IPv6ReceiverStarted());
            while (this._cancellationToken.IsCancellationRequested != true)
            {
                try
                {
                    IPAddress remoteAddress;
                    var icmpResponse = new byte[1024];
                    var responseSize = NativeSocket.ReceiveFrom(this.upRawICMPv6, AddressFamily.InterNetworkV6, icmpResponse, out remoteAddress, out ushort remotePort);
                    var timestamp = Clock2.GetTimestamp();
                    if (this._cancellationToken.IsCancellationRequested)
                        break;

                    if (responseSize >= 0)
                    {
                        this.receivedPackets.TryAdd(new ReceivedPacket(timestamp, remoteAddress, icmpResponse));
                    }
                }
                catch (Exception e)
                {
                    this.ErrorRaised?.Invoke(e, null);
                }
            }
        }

        /// <summary>
        /// Takes each queued reply, keeps only echo replies and time-exceeded messages, and
        /// completes the pending packet whose sequence the reply carries.
        /// </summary>
        void MatchResponses()
        {
            FileWatch.Logger.Log(aka.Messages2.ResponseMatcherStarted());
            short plus = 0;
            ushort ProbeID = 0;
            ushort msIdentification = 0;
            IcmpPackets.IcmpType ip;
            IcmpPackets.Icmpv6Type ipv6;
            try
            {
                foreach (var i in receivedPackets.GetConsumingEnumerable())
                {
                    try
                    {
                        var address = i.Sender;
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // For IPv4 the buffer holds the IP header, so the ICMP type is read at
                            // offset 20, just past a 20-byte header without options.
                            ip = (IcmpPackets.IcmpType)i.Buffer[20];
                            switch (ip)
                            {
                                case IcmpPackets.IcmpType.EchoReply:
                                case IcmpPackets.IcmpType.TimeExceeded:
                                    // plus is the offset that NativeSocket.GetHeaderLength gives
                                    // for this type. The identifier and sequence are read 4 and 6
                                    // bytes past it.
                                    plus = NativeSocket.GetHeaderLength(ip);
                                    break;
                                default:
                                    continue;
                            }
                        }
                        else if (address.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            // For IPv6 the buffer starts at the ICMPv6 header, so the type is the
                            // first byte.
                            ipv6 = (IcmpPackets.Icmpv6Type)i.Buffer[0];
                            if (ipv6 != IcmpPackets.Icmpv6Type.EchoReply && ipv6 != IcmpPackets.Icmpv6Type.TimeExceeded)
                                continue;
                            plus = NativeSocket.GetHeaderLength(ipv6);
                        }

                        // BitConverter reads both fields in machine byte order, the same way the
                        // requests were matched when they were stored.
                        msIdentification = BitConverter.ToUInt16(i.Buffer, plus + 4);
                        ProbeID = BitConverter.ToUInt16(i.Buffer, plus + 6);

                        // Replies carrying another process's identifier are ignored.
                        if (msIdentification != this.msCorrelation)
                            continue;

                        PacketInformation outValue;
                        if (this.ConcurrentDictonary.TryRemove(ProbeID, out outValue))
                        {
                            // The reply's arrival time and sender address are recorded before
                            // PacketCompleted is raised.
                            outValue.SetDidReplyAtTimestamp(i.Timestamp);
                            outValue.SetReplyAddress(address);
                            if (this.PacketCompleted != null)
                                this.PacketCompleted(this, outValue);
                        }
                    }
                    catch (Exception e)
                    {
                        this.ErrorRaised?.Invoke(e, null);
                    }
                }
            }
            catch (OperationCanceledException)
            {

            }
        }

        /// <summary>
        /// Replaces the handle with a new datagram ICMP socket only if the current one is invalid.
        /// Returns true only when that new socket is valid.
        /// </summary>
        bool ReopenIPv4Socket(ref IntPtr rawsocket)
        {
            if (!this.IsSocketValid(rawsocket))
            {
                rawsocket = NativeSocket.CreateSocket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp);
                if (this.IsSocketValid(rawsocket)) return true;
            }
            return false;
        }

        bool ReopenIPv6Socket(ref IntPtr rawsocket)
        {
            if (!this.IsSocketValid(rawsocket))
            {
                rawsocket = NativeSocket.CreateSocket(ipAddressFamily, SocketType.Dgram, ProtocolType.IcmpV6);
                if (this.IsSocketValid(rawsocket)) return true;
            }
            return false;
        }

        /// <summary>
        /// On Windows every handle counts as valid. Elsewhere a zero handle is invalid, and a
        /// handle is valid only when fcntl returns 0; any other result closes the handle.
        /// </summary>
        bool IsSocketValid(IntPtr raw)
        {
            if (Platform.IsWindows())
                return true;

            if (!raw.Equals(IntPtr.Zero))
            {
                var paranoia = IcmpSocketClient.fcntl(raw, FcntlCommand.GetFdFlags);
                if (paranoia == 0)
                    return true;

                NativeSocket.Close(raw);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Each Run method invokes Callback on its task's thread before it enters its loop.
        /// </summary>
        void RunIPv4Receiver()
        {
            this.Callback?.Invoke();
            this.ReceiveIPv4();
        }

        void RunIPv6Receiver()
        {
            this.Callback?.Invoke();
            this.ReceiveIPv6();
        }

        void RunSender()
        {
            this.Callback?.Invoke();
            this.SendLoop();
        }
    }
}
