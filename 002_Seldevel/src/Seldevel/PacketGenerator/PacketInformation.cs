using System;
using System.Net;
using IcmpSockets;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    ///     One probe: what a packet generator is to send, and what came of it (a reply with its latency, or a timeout).
    ///     Timestamps are <see cref="Clock2" /> ticks; latencies are milliseconds, -1 when there is no reply.
    /// </summary>
    public class PacketInformation
    {
        public PacketInformation(string collectorID, DateTime created, IPAddress targetAddress, string networkInterface,
            ushort hop, int packetSize, TimeSpan timeout, TimeSpan interval, byte toS, byte[] cargo, bool isTargetProbe,
            string tag)
        {
            CollectorID = collectorID;
            Created = created;
            TargetAddress = targetAddress;
            NetworkInterface = networkInterface;
            Hop = hop;
            PacketSize = packetSize;
            Timeout = timeout;
            Interval = interval;
            ToS = toS;
            Cargo = cargo;
            IsTargetProbe = isTargetProbe;
            Tag = tag;
        }

        public string CollectorID { get; }
        public DateTime Created { get; }
        public IPAddress TargetAddress { get; }
        public string NetworkInterface { get; }
        public ushort Hop { get; }
        public int PacketSize { get; }
        public TimeSpan Timeout { get; }
        public TimeSpan Interval { get; }
        public byte ToS { get; }
        public byte[] Cargo { get; }
        public bool IsTargetProbe { get; }
        public string Tag { get; }
        public bool AllowFragmentation { get; set; }
        public IPacketGeneratorSettings GeneratorSettings { get; set; }

        private long _sentTimestamp;
        // 0 until the packet is sent
        public long TimeoutTimestamp { get; private set; }
        public IPAddress ReplyAddress { get; private set; }
        public float Latency { get; private set; } = -1;
        public bool IsTimeout { get; private set; }
        public bool IsParticipating { get; private set; } = true;
        public string Reason { get; private set; }

        public void SetSentNow()
        {
            _sentTimestamp = Clock2.GetTimestamp();
            TimeoutTimestamp = _sentTimestamp + Timeout.Ticks;
        }

        public void SetDidReplyAtTimestamp(long timestamp)
        {
            SetLatency((float)TimeSpan.FromTicks(timestamp - _sentTimestamp).TotalMilliseconds);
        }

        public void SetDidReplyNow()
        {
            SetDidReplyAtTimestamp(Clock2.GetTimestamp());
        }

        public void SetLatency(float latency)
        {
            Latency = latency;
            IsTimeout = false;
        }

        public void SetReplyAddress(IPAddress address)
        {
            ReplyAddress = address;
        }

        public void SetDidTimeout(string reason = null)
        {
            Latency = -1;
            IsTimeout = true;
            Reason = reason;
        }

        public void SetNotParticipating(string reason)
        {
            IsParticipating = false;
            Reason = reason;
        }
    }
}
