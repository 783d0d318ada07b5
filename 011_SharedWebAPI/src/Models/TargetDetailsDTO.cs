/*
 * Extends GridDetailsDTO with one target's description, address and DNS name as text, a host id,
 * running and new flags, a trace interval, first and latest sample times and a hub sentinel
 * number. Each property simply stores what it is given. An instance can also fill the Details slot
 * of TraceGraphRowsDTO, which is typed as the base class.
 */
using System;

namespace SharedWebAPI.Models
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class TargetDetailsDTO : GridDetailsDTO
    {
        private string _targetDescription;
        /// <summary>
        /// Address and DNS name are kept as strings and never parsed, so an invalid or empty value
        /// is accepted.
        /// </summary>
        private string _targetIPAddress;
        private string _targetDNSName;
        private string _targetHostID;
        private bool _isRunning;
        private bool _isNew;
        /// <summary>
        /// The interval is a double with no unit or range check here; zero and negative values are
        /// stored as given.
        /// </summary>
        private double _traceInterval;
        /// <summary>
        /// An unset sample time holds default(DateTime), which is DateTime.MinValue. Nothing keeps
        /// FirstSample no later than LatestSample.
        /// </summary>
        private DateTime _firstSample;
        private DateTime _latestSample;
        /// <summary>
        /// Held as a long, whereas TraceGraphRowDTO keeps SentinelId as a string.
        /// </summary>
        private long _hubSentinelID;

        public string TargetDescription
        {
            get
            {
                return _targetDescription;
            }
            set
            {
                _targetDescription = value;
            }
        }

        public string TargetIPAddress
        {
            get
            {
                return _targetIPAddress;
            }
            set
            {
                _targetIPAddress = value;
            }
        }

        public string TargetDNSName
        {
            get
            {
                return _targetDNSName;
            }
            set
            {
                _targetDNSName = value;
            }
        }

        public string TargetHostID
        {
            get
            {
                return _targetHostID;
            }
            set
            {
                _targetHostID = value;
            }
        }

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

        public bool IsNew
        {
            get
            {
                return _isNew;
            }
            set
            {
                _isNew = value;
            }
        }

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

        public DateTime FirstSample
        {
            get
            {
                return _firstSample;
            }
            set
            {
                _firstSample = value;
            }
        }

        public DateTime LatestSample
        {
            get
            {
                return _latestSample;
            }
            set
            {
                _latestSample = value;
            }
        }

        public long HubSentinelID
        {
            get
            {
                return _hubSentinelID;
            }
            set
            {
                _hubSentinelID = value;
            }
        }
    }
}
