/*
 * Defines the MessagePack-serializable shapes for bucketed latency data. DataPointBucketResult
 * wraps a sequence of DataPointBucketDTO with the first and most recent datapoint times and a
 * low-resolution flag. Each DataPointBucketDTO holds one bucket's latency figures, jitter, packet
 * counts, sample-set range and per-hop route data. A DTO is either created empty and filled
 * through its setters, or copied from a Seldevel.Model.DataPointBucket. Every serialized member
 * has an explicit integer Key, so the wire form is an array indexed by those numbers rather than a
 * map keyed by member names.
 */
using MessagePack;
using System;
using System.Collections.Generic;

namespace SharedWebAPI.Models
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    [MessagePackObject]
    public class DataPointBucketResult
    {
        /// <summary>
        /// Key numbers fix each member's position in the serialized array. Reordering or reusing
        /// them breaks reading data written with the old numbers, so a new member needs an unused
        /// key. Points is typed as IEnumerable, so serializing enumerates whatever sequence was
        /// assigned, and a deferred query runs at that moment.
        /// </summary>
        [Key(0)]
        public IEnumerable<DataPointBucketDTO> Points;

        [Key(1)]
        public DateTime FirstDatapoint;

        [Key(2)]
        public DateTime MostRecentDatapoint;

        [Key(3)]
        public bool UsingLowResolution;
    }

    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    [MessagePackObject]
    public class DataPointBucketDTO
    {
        private long period;
        /// <summary>
        /// Keys run from 0 to 18 without gaps across the nineteen properties, matching the nineteen
        /// assignments in the copying constructor.
        /// </summary>
        [Key(0)]
        public long Period
        {
            get
            {
                return this.period;
            }
            set
            {
                this.period = value;
            }
        }

        private bool isStartTrace;
        [Key(1)]
        public bool IsStartTrace
        {
            get
            {
                return this.isStartTrace;
            }
            set
            {
                this.isStartTrace = value;
            }
        }

        private int unitNumber;
        [Key(2)]
        public int UnitNumber
        {
            get
            {
                return this.unitNumber;
            }
            set
            {
                this.unitNumber = value;
            }
        }

        private float firstLatency;
        [Key(3)]
        public float FirstLatency
        {
            get
            {
                return this.firstLatency;
            }
            set
            {
                this.firstLatency = value;
            }
        }

        private float latencyMinimum;
        [Key(4)]
        public float LatencyMinimum
        {
            get
            {
                return this.latencyMinimum;
            }
            set
            {
                this.latencyMinimum = value;
            }
        }

        private float latencyMaximum;
        [Key(5)]
        public float LatencyMaximum
        {
            get
            {
                return this.latencyMaximum;
            }
            set
            {
                this.latencyMaximum = value;
            }
        }

        private float jitter;
        [Key(6)]
        public float Jitter
        {
            get
            {
                return this.jitter;
            }
            set
            {
                this.jitter = value;
            }
        }

        private float averageLatency;
        [Key(7)]
        public float AverageLatency
        {
            get
            {
                return this.averageLatency;
            }
            set
            {
                this.averageLatency = value;
            }
        }

        private int latencyCount;
        [Key(8)]
        public int LatencyCount
        {
            get
            {
                return this.latencyCount;
            }
            set
            {
                this.latencyCount = value;
            }
        }

        private bool hasNotParticipating;
        [Key(9)]
        public bool HasNotParticipating
        {
            get
            {
                return this.hasNotParticipating;
            }
            set
            {
                this.hasNotParticipating = value;
            }
        }

        private int lostPacketCount;
        [Key(10)]
        public int LostPacketCount
        {
            get
            {
                return this.lostPacketCount;
            }
            set
            {
                this.lostPacketCount = value;
            }
        }

        private int sampleSetIndexEnd;
        /// <summary>
        /// SampleSetIndexEnd takes Key 11 and SampleSetIndexStart Key 12, the reverse of what their
        /// names suggest. Wire positions come from these numbers, not from member order, so they
        /// must stay as they are.
        /// </summary>
        [Key(11)]
        public int SampleSetIndexEnd
        {
            get
            {
                return this.sampleSetIndexEnd;
            }
            set
            {
                this.sampleSetIndexEnd = value;
            }
        }

        private int sampleSetIndexStart;
        [Key(12)]
        public int SampleSetIndexStart
        {
            get
            {
                return this.sampleSetIndexStart;
            }
            set
            {
                this.sampleSetIndexStart = value;
            }
        }

        private long routeBitMask;
        [Key(13)]
        public long RouteBitMask
        {
            get
            {
                return this.routeBitMask;
            }
            set
            {
                this.routeBitMask = value;
            }
        }

        private short routeLength;
        [Key(14)]
        public short RouteLength
        {
            get
            {
                return this.routeLength;
            }
            set
            {
                this.routeLength = value;
            }
        }

        /// <summary>
        /// RouteHostLatencies, RouteHostSentCount and RouteHostLostCount are per-host arrays.
        /// Nothing here ties their lengths to RouteLength or to each other, and any of them may be
        /// null.
        /// </summary>
        private float[] routeHostLatencies;
        [Key(15)]
        public float[] RouteHostLatencies
        {
            get
            {
                return this.routeHostLatencies;
            }
            set
            {
                this.routeHostLatencies = value;
            }
        }

        private short[] routeHostSentCount;
        [Key(16)]
        public short[] RouteHostSentCount
        {
            get
            {
                return this.routeHostSentCount;
            }
            set
            {
                this.routeHostSentCount = value;
            }
        }

        private short[] routeHostLostCount;
        [Key(17)]
        public short[] RouteHostLostCount
        {
            get
            {
                return this.routeHostLostCount;
            }
            set
            {
                this.routeHostLostCount = value;
            }
        }

        private bool moreDetailAvailable;
        [Key(18)]
        public bool MoreDetailAvailable
        {
            get
            {
                return this.moreDetailAvailable;
            }
            set
            {
                this.moreDetailAvailable = value;
            }
        }

        /// <summary>
        /// Gives an empty instance whose members are then filled through the property setters, for
        /// example during deserialization.
        /// </summary>
        public DataPointBucketDTO()
        {

        }

        /// <summary>
        /// Copies all nineteen members from bucket through the setters, in Key order from Period to
        /// MoreDetailAvailable. bucket must not be null. Each member added to the class needs both
        /// a new Key and a line here.
        /// </summary>
        public DataPointBucketDTO(Seldevel.Model.DataPointBucket bucket)
        {
            this.Period = bucket.Period;
            this.IsStartTrace = bucket.IsStartTrace;
            this.UnitNumber = bucket.UnitNumber;
            this.FirstLatency = bucket.FirstLatency;
            this.LatencyMinimum = bucket.LatencyMinimum;
            this.LatencyMaximum = bucket.LatencyMaximum;
            this.Jitter = bucket.Jitter;
            this.AverageLatency = bucket.AverageLatency;
            this.LatencyCount = bucket.LatencyCount;
            this.HasNotParticipating = bucket.HasNotParticipating;
            this.LostPacketCount = bucket.LostPacketCount;
            this.SampleSetIndexEnd = bucket.SampleSetIndexEnd;
            this.SampleSetIndexStart = bucket.SampleSetIndexStart;
            this.RouteBitMask = bucket.RouteBitMask;
            this.RouteLength = bucket.RouteLength;
            this.RouteHostLatencies = bucket.RouteHostLatencies;
            this.RouteHostSentCount = bucket.RouteHostSentCount;
            this.RouteHostLostCount = bucket.RouteHostLostCount;
            this.MoreDetailAvailable = bucket.MoreDetailAvailable;
        }
    }
}
