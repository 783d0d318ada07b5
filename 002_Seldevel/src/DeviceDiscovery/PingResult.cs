/*
 * Records the outcome of pinging one address: the target, the address that answered if any, the
 * round-trip time and a status text. The second constructor leaves ResponseAddress null and
 * Latency zero. IsTimedOut treats a null ResponseAddress as a timeout.
 */
using System;
using System.Net;
using aka;

namespace DeviceDiscovery
{
    public class PingResult
    {
        public PingResult(IPAddress ip, IPAddress address, TimeSpan time, string stat)
        {
            Address = ip;
            ResponseAddress = address;
            Latency = time;
            Status = stat;
        }

        public PingResult(IPAddress ip, string stat)
        {
            Address = ip;
            Status = stat;
        }

        public bool IsTimedOut => (ResponseAddress == null);

        public IPAddress ResponseAddress { get; private set; }

        public IPAddress Address { get; private set; }

        public TimeSpan Latency { get; private set; }

        public string Status { get; private set; }

        /// <summary>
        /// Chooses the timeout format, which shows only the target, or the full format with
        /// responder, latency in milliseconds and status.
        /// </summary>
        public override string ToString()
        {
            if (IsTimedOut)
            {
                return string.Format(Messages2.cw(), Address);
            }
            return string.Format(Messages2.cX(), Address, ResponseAddress, Latency.TotalMilliseconds, Status);
        }
    }
}
