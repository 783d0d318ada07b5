/*
 * Describes one row of a trace graph: target identity strings, a PL value with minimum, maximum,
 * average and current readings, good and total counts, a hop number, two time ranges, an
 * open-ended column map and status flags. MessagePack serializes it by integer Key, so each
 * property's wire position is fixed by its Key number rather than by its name. The private fields
 * behind the properties carry no Key and are not serialized themselves.
 */
using System;
using System.Collections.Generic;
using MessagePack;

namespace SharedWebAPI.Models
{
    [MessagePackObject]
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TraceGraphRowDTO
    {
        private string _uniqueID;
        private string _ip;
        private string _dnsName;
        private string _sentinelId;
        private float _pl;
        private float _minimum;
        private float _maximum;
        private float _average;
        private float _current;
        private long _goodCount;
        private long _totalCount;
        private int _hopNum;
        private DateTime _start;
        private DateTime _end;
        private DateTime _traceStart;
        private DateTime _traceEnd;
        /// <summary>
        /// Starts as an empty dictionary so a new row can take column entries at once. Assigning
        /// null replaces it, after which Columns returns null.
        /// </summary>
        private Dictionary<string, object> _columns = new Dictionary<string, object>();
        private double _traceInterval;
        private bool _isRunning;
        private bool _editable;
        private bool _hasAlert;
        private string _errorMessage;
        private bool _isDirectPing;

        /// <summary>
        /// Keys 0 through 22 are each used once, with no gaps. Because MessagePack writes
        /// integer-keyed members by position, changing a Key makes existing payloads and peers read
        /// that value into a different member.
        /// </summary>
        [Key(0)]
        public string UniqueID
        {
            get
            {
                return _uniqueID;
            }
            set
            {
                _uniqueID = value;
            }
        }
        [Key(1)]
        public string IP

        {
            get
            {
                return _ip;
            }
            set
            {
                _ip = value;
            }
        }
        [Key(2)]
        public string DNSName
        {
            get
            {
                return _dnsName;
            }
            set
            {
                _dnsName = value;
            }
        }
        [Key(3)]
        public string SentinelId
        {
            get
            {
                return _sentinelId;
            }
            set
            {
                _sentinelId = value;
            }
        }
        /// <summary>
        /// PL is stored independently and is not computed from GoodCount and TotalCount, so the two
        /// may disagree. Nothing orders Minimum, Average and Maximum either.
        /// </summary>
        [Key(4)]
        public float PL
        {
            get
            {
                return _pl;
            }
            set
            {
                _pl = value;
            }
        }
        [Key(5)]
        public float Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                _minimum = value;
            }
        }
        [Key(6)]
        public float Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                _maximum = value;
            }
        }
        [Key(7)]
        public float Average
        {
            get
            {
                return _average;
            }
            set
            {
                _average = value;
            }
        }
        [Key(8)]
        public float Current
        {
            get
            {
                return _current;
            }
            set
            {
                _current = value;
            }
        }
        /// <summary>
        /// Both counts are longs with no check that GoodCount is at most TotalCount; a TotalCount
        /// of 0 is accepted as is.
        /// </summary>
        [Key(9)]
        public long GoodCount
        {
            get
            {
                return _goodCount;
            }
            set
            {
                _goodCount = value;
            }
        }
        [Key(10)]
        public long TotalCount
        {
            get
            {
                return _totalCount;
            }
            set
            {
                _totalCount = value;
            }
        }
        [Key(11)]
        public int HopNum
        {
            get
            {
                return _hopNum;
            }
            set
            {
                _hopNum = value;
            }
        }
        /// <summary>
        /// Start and End form one range, and TraceStart and TraceEnd form another. None of the four
        /// is checked against the others, and an unset one holds DateTime.MinValue.
        /// </summary>
        [Key(12)]
        public DateTime Start
        {
            get
            {
                return _start;
            }
            set
            {
                _start = value;
            }
        }
        [Key(13)]
        public DateTime End
        {
            get
            {
                return _end;
            }
            set
            {
                _end = value;
            }
        }
        [Key(14)]
        public DateTime TraceStart
        {
            get
            {
                return _traceStart;
            }
            set
            {
                _traceStart = value;
            }
        }
        [Key(15)]
        public DateTime TraceEnd
        {
            get
            {
                return _traceEnd;
            }
            set
            {
                _traceEnd = value;
            }
        }
        /// <summary>
        /// Values are typed object, so their wire form depends on each entry's runtime type rather
        /// than on this declaration.
        /// </summary>
        [Key(16)]
        public Dictionary<string, object> Columns
        {
            get
            {
                return _columns;
            }
            set
            {
                _columns = value;
            }
        }
        [Key(17)]
        public double TraceInterval
        {
            get
            {
                return _traceInterval;
            }
            set
            {
                _traceInterval = value;
            }
        }
        [Key(18)]
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                _isRunning = value;
            }
        }
        [Key(19)]
        public bool Editable
        {
            get
            {
                return _editable;
            }
            set
            {
                _editable = value;
            }
        }
        [Key(20)]
        public bool HasAlert
        {
            get
            {
                return _hasAlert;
            }
            set
            {
                _hasAlert = value;
            }
        }
        /// <summary>
        /// ErrorMessage is independent of IsRunning and HasAlert; a row can carry a message
        /// whichever way its flags are set.
        /// </summary>
        [Key(21)]
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
            }
        }
        /// <summary>
        /// Key 22 is the highest in use, so a new member takes Key 23 rather than reusing an
        /// existing number.
        /// </summary>
        [Key(22)]
        public bool IsDirectPing
        {
            get
            {
                return _isDirectPing;
            }
            set
            {
                _isDirectPing = value;
            }
        }
    }
}
