/*
 * Contract for one hop sample: paired getters and setters for average, minimum and maximum
 * latency, jitter, packets sent and lost, bytes, TTL, hop index, timestamp ticks and responding
 * and final flags, plus a getter for the timestamp as a DateTime.
 */
using System;

namespace ErrorReporting
{
    public interface IHopData
    {
        float GetAverageLatency();

        void SetAverageLatency(float value);

        float GetMinLatency();

        void SetMinLatency(float value);

        float GetMaxLatency();

        void SetMaxLatency(float value);

        long GetPacketsSent();

        void SetPacketsSent(long value);

        long GetPacketsLost();

        void SetPacketsLost(long value);

        bool GetIsResponding();

        void SetIsResponding(bool value);

        bool GetIsFinal();

        void SetIsFinal(bool value);

        float GetJitter();

        void SetJitter(float value);

        long GetBytes();

        void SetBytes(long value);

        long GetTimestampTicks();

        void SetTimestampTicks(long value);

        /// <summary>
        /// TTL is held as a short, while the packet and byte counts are long.
        /// </summary>
        short GetTtl();

        void SetTtl(short value);

        /// <summary>
        /// GetTimestamp has no matching setter; SetTimestampTicks is the one setter here that takes
        /// a time value.
        /// </summary>
        DateTime GetTimestamp();

        int GetHopIndex();

        void SetHopIndex(int value);
    }
}
