/*
 * Holds one quality definition as plain settable state: an integer id and name, links to the
 * definitions it replaces and is replaced by, two visibility flags, three metric factor objects, a
 * rating switch, two score thresholds, two sensitivity counts and a no-data ignore time. Each
 * property reads and writes its backing field directly, with no validation, so whatever a caller
 * or binder assigns is kept unchanged.
 */
using Seldevel.MonitoringDB;

namespace SharedWebAPI.Models
{
    [global::System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class QualityDefDTO
    {
        #region Private Fields
        /// <summary>
        /// Each field keeps its type's default until assigned: 0 for the int fields, false for the
        /// bools, 0f for the floats and null for the name. An unsaved or partly bound instance
        /// therefore reports id 0 rather than failing.
        /// </summary>
        private int _id;
        private string _name;
        /// <summary>
        /// The two link ids are plain ints, not nullable, so an absent link cannot be told apart
        /// from id 0. Nothing checks that the two point at each other or differ from Id.
        /// </summary>
        private int _replacesId;
        private int _replacedById;
        private bool _globalSystem;
        private bool _hidden;
        /// <summary>
        /// No factor object is created here, so each of the three keeps its type's default until a
        /// caller assigns one.
        /// </summary>
        private QualityMetricFactorDTO _latencyFactor;
        private QualityMetricFactorDTO _packetLossFactor;
        private QualityMetricFactorDTO _jitterFactor;
        private bool _rateService;
        /// <summary>
        /// Nothing orders the two thresholds; a WarningScore above BadScore, or a negative or NaN
        /// value, is stored as given.
        /// </summary>
        private float _warningScore;
        private float _badScore;
        /// <summary>
        /// The two sensitivity counts are independent ints with no range check, so zero and
        /// negative values pass through.
        /// </summary>
        private int _enterSensitivity;
        private int _exitSensitivity;
        private int _ignoreTimeAfterNoData;
        #endregion

        #region Public Properties

        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        public int ReplacesId
        {
            get
            {
                return _replacesId;
            }
            set
            {
                _replacesId = value;
            }
        }
        public int ReplacedById
        {
            get
            {
                return _replacedById;
            }
            set
            {
                _replacedById = value;
            }
        }
        public bool GlobalSystem
        {
            get
            {
                return _globalSystem;
            }
            set
            {
                _globalSystem = value;
            }
        }
        public bool Hidden
        {
            get
            {
                return _hidden;
            }
            set
            {
                _hidden = value;
            }
        }
        public QualityMetricFactorDTO LatencyFactor
        {
            get
            {
                return _latencyFactor;
            }
            set
            {
                _latencyFactor = value;
            }
        }
        public QualityMetricFactorDTO PacketLossFactor
        {
            get
            {
                return _packetLossFactor;
            }
            set
            {
                _packetLossFactor = value;
            }
        }
        public QualityMetricFactorDTO JitterFactor
        {
            get
            {
                return _jitterFactor;
            }
            set
            {
                _jitterFactor = value;
            }
        }
        public bool RateService
        {
            get
            {
                return _rateService;
            }
            set
            {
                _rateService = value;
            }
        }
        public float WarningScore
        {
            get
            {
                return _warningScore;
            }
            set
            {
                _warningScore = value;
            }
        }
        public float BadScore
        {
            get
            {
                return _badScore;
            }
            set
            {
                _badScore = value;
            }
        }
        public int EnterSensitivity
        {
            get
            {
                return _enterSensitivity;
            }
            set
            {
                _enterSensitivity = value;
            }
        }
        public int ExitSensitivity
        {
            get
            {
                return _exitSensitivity;
            }
            set
            {
                _exitSensitivity = value;
            }
        }
        public int IgnoreTimeAfterNoData
        {
            get
            {
                return _ignoreTimeAfterNoData;
            }
            set
            {
                _ignoreTimeAfterNoData = value;
            }
        }
        #endregion
    }
}
