/*
 * Holds the settings for one collector run as properties whose Settings.Setting attributes give
 * the defaults, and keeps the packet generator's own settings in two forms: a live object and the
 * JObject that is persisted. The live object is built lazily from the JSON on first read of
 * PacketGenSettings, OnSerializing writes it back into the JSON before saving, and CopyFrom
 * replaces the JSON and drops the object so that the next read rebuilds it. TraceInterval is
 * marked CanCopy=false and is taken from the source only on an instance's first CopyFrom.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using aka;
using DeviceDiscovery;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace Seldevel.Controller
{
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    [MetaUI.MetaSettingOption(MetaUI.MemberInclusion.OptOut)]
    public class CollectorSettings : Settings.SettingsBase
    {
        // These are saved so used for JSON deserialization
        private string _pingTypeID;
        private TimeSpan _aggregationBucketSize;
        private TimeSpan _traceInterval;
        private byte _maxHops;
        private int _maxTraceCount;                
        private TimeSpan _timeToRun;
        private TimeSpan _timeout;
        private TimeSpan _interHopDelay;                
        private string _dataFolder;
        private int _packetSize;        
        private PacketGenerator.IPacketGeneratorSettings _packetGenSettings;
        private JObject _packetGenSettingsJson;
        private bool _allowPacketFragmentation;
        private string _networkInterface;
        private bool _finalHopOnly;
        private byte _tosDSCPHeaderByte;
        private int _startingHop;
        private bool _useNonThreadingNameLookups ;
        private int _maxConcurrentRequests;
        private AdvancedCargo _advCargo;
        private string _advCargoValue;
        private string _advCargoFilePath;
        private string _configID;
        
        
        /// <summary>
        /// Selects the packet generator entry in InitPacketGenSettings; when null or empty it is
        /// set there to the ID of the first registered entry.
        /// </summary>
        [Settings.Setting]
        public string PingTypeID
        {
            get { return _pingTypeID; }
            set { _pingTypeID = value; }
        }

        /// <summary>
        /// The default string uses the TimeSpan d:hh:mm:ss.f layout, so this is five minutes and
        /// TraceInterval's default below is 2.5 seconds.
        /// </summary>
        [Settings.Setting(typeof(System.TimeSpan), "0:00:05:00.0")]
        public TimeSpan AggregationBucketSize
        {
            get { return _aggregationBucketSize;  }
            set { _aggregationBucketSize = value;  }
        }
        

        [Settings.Setting(typeof(TimeSpan),"0:00:00:02.5", CanCopy=false)]
        public TimeSpan TraceInterval
        {
            get { return _traceInterval; }
            set { _traceInterval = value; }
        }
        
        
        [Settings.Setting((byte)35)]
        public byte MaxHops
        {
            get { return _maxHops; }
            set { _maxHops = value; }
        }
        

        [Settings.Setting(0)]
        public int MaxTraceCount
        {
            get { return _maxTraceCount; }
            set { _maxTraceCount = value; }
        }
        

        [Settings.Setting(typeof(TimeSpan),"0:00:00:00.0")]
        public TimeSpan TimeToRun
        {
            get { return _timeToRun; }
            set { _timeToRun = value; }
        }
        

        [Settings.Setting(typeof(TimeSpan), "0:00:00:03.0")]
        public TimeSpan Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }
        


        [Settings.Setting(typeof(TimeSpan),"0:00:00:00.00")]
        public TimeSpan InterHopDelay
        {
            get { return _interHopDelay; }
            set { _interHopDelay = value; }
        }
        

        [Settings.Setting]
        public string DataFolder
        {
            get { return _dataFolder; }
            set { _dataFolder = value; }
        }
        

        /// <summary>
        /// Default of 56; ToText does not report this value.
        /// </summary>
        [Settings.Setting(56)]
        public int PacketSize
        {
            get { return _packetSize; }
            set { _packetSize = value; }
        }
        
       
        // Retrieves or initializes if needed
        public PacketGenerator.IPacketGeneratorSettings PacketGenSettings
        {
            get
            {
                if (_packetGenSettings == null)
                {
                    InitPacketGenSettings();
                }
                return _packetGenSettings;                
            }
            set
            {
                _packetGenSettings = value;
            }
        }

        /// <summary>
        /// Resolves the generator entry in three steps: the first list entry when PingTypeID is
        /// empty, otherwise a case-insensitive ID match, and the first entry if nothing matches.
        /// For example, a saved ID of "xyz" with no match falls back to the first entry while
        /// PingTypeID keeps "xyz". An empty PacketGenInfoList makes either fallback throw.
        /// </summary>
        private void InitPacketGenSettings()
        {
            PacketGenInfo packetGenInfo = null;
            if (string.IsNullOrEmpty(PingTypeID))
            {
                // No packet type present, use the first in the list
                packetGenInfo = HubConfiguration.PacketGenInfoList[0];
                PingTypeID = packetGenInfo.ID;
            }
            else
            {
                // Got saved type, find it, or grab default
                packetGenInfo = HubConfiguration.PacketGenInfoList.FirstOrDefault(i => i.ID.Equals(PingTypeID, StringComparison.OrdinalIgnoreCase));
            }

            if (packetGenInfo == null)
            {
                // Last resort, should never get here unless something is wrong with reg
                packetGenInfo = HubConfiguration.PacketGenInfoList.First();
            }

            // Create settings for this type
            var psettings = packetGenInfo.CreateSettings(packetGenInfo);

            // Initialize defaults on that settings
            if (PacketGenSettingsJSON == null)            
                PacketGenSettingsJSON = ((SettingsBase)psettings).SerializeAsJObject();
            
            _packetGenSettings = (IPacketGeneratorSettings)Settings.SettingsBase.Deserialize(PacketGenSettingsJSON, psettings.GetType());             
        }        

        /// <summary>
        /// Persisted form of PacketGenSettings, hidden from MetaUI; CopyFrom and OnSerializing keep
        /// it in step with the live object.
        /// </summary>
        [Settings.Setting]
        [MetaUI.MetaSettingIgnore]
        public JObject PacketGenSettingsJSON
        {
            get { return _packetGenSettingsJson; }
            set { _packetGenSettingsJson = value; }
        }

        [Settings.Setting(true)]
        public bool AllowPacketFragmentation
        {
            get { return _allowPacketFragmentation; }
            set { _allowPacketFragmentation = value; }
        }

        [Settings.Setting]
        public string NetworkInterface
        {
            get { return _networkInterface; }
            set { _networkInterface = value; }
        }


        [Settings.Setting()]
        public bool FinalHopOnly
        {
            get { return _finalHopOnly; }
            set { _finalHopOnly = value; }
        }

        [Settings.Setting()]
        public byte TosDSCPHeaderByte
        {
            get { return _tosDSCPHeaderByte; }
            set { _tosDSCPHeaderByte = value; }
        }


        /// <summary>
        /// Default of -1.
        /// </summary>
        [Settings.Setting(-1)]
        public int StartingHop
        {
            get { return _startingHop; }
            set { _startingHop = value; }
        }


        [Settings.Setting()]
        public bool UseNonThreadingNameLookups
        {
            get { return _useNonThreadingNameLookups ; }
            set { _useNonThreadingNameLookups  = value; }
        }

        [Settings.Setting(100)]
        public int MaxConcurrentRequests
        {
            get { return _maxConcurrentRequests; }
            set { _maxConcurrentRequests = value; }
        }
        
        [Settings.Setting(AdvancedCargo.Default)]
        public AdvancedCargo AdvCargo
        {
            get { return _advCargo; }
            set { _advCargo = value; }
        }
        [Settings.Setting]
        public string AdvCargoValue
        {
            get { return _advCargoValue; }
            set { _advCargoValue = value; }
        }
        [Settings.Setting]
        public string AdvCargoFilePath
        {
            get { return _advCargoFilePath; }
            set { _advCargoFilePath = value; }
        }
        /// <summary>
        /// Returns an empty array when AdvCargo is Default; otherwise the UTF-8 bytes of
        /// AdvCargoValue, with null treated as empty. AdvCargoFilePath is not read here.
        /// </summary>
        [MetaUI.MetaSettingIgnore]
        public byte[] GetCargoValue()
        {
            if (AdvCargo != AdvancedCargo.Default)
            {
                var txt = Encoding.UTF8.GetBytes(AdvCargoValue ?? string.Empty);
                return txt;
            }
            else
            {
                return new byte[] { };
            }
        }
        
        /// <summary>
        /// Has no Settings.Setting attribute, unlike the properties above.
        /// </summary>
        public string ConfigurationID
        {
            get { return _configID; }
            set { _configID = value; }
        }
        
        /// <summary>
        /// Assigns eight properties through their setters; properties not passed keep whatever
        /// value they already hold.
        /// </summary>
        public CollectorSettings(string pingTypeID, TimeSpan traceInterval, byte maxHops,
            int maxTraceCount, TimeSpan timeToRun, TimeSpan timeout,
             TimeSpan interHopDelay,
             string dataFolder, DateTime scheduleDatime, RepeatAt scheduleRepeat)
        {                        
            PingTypeID = pingTypeID;
            TraceInterval = traceInterval;
            MaxHops = maxHops;
            MaxTraceCount = maxTraceCount;            
            TimeToRun = timeToRun;
            Timeout = timeout;
            InterHopDelay = interHopDelay;
            DataFolder = dataFolder;
        }

        public CollectorSettings()
        {           
        }

        /// <summary>
        /// Builds eight display lines in a fixed order. TraceInterval, Timeout and InterHopDelay
        /// are shown as total milliseconds, TimeToRun as a TimeSpan.
        /// </summary>
        public string[] ToText()
        {
            List<string> list = new List<string>();
            
            list.Add(string.Format(Messages2.CollSettPingType(), PingTypeID));
            list.Add(string.Format(Messages2.CollSettTraceInterval(), TraceInterval.TotalMilliseconds.ToString(Messages2.FOStringNullorEmtpyConstatnt())));
            list.Add(string.Format(Messages2.CollSettMaxHops(), MaxHops));
            list.Add(string.Format(Messages2.CollSettMaxTraceCount(), MaxTraceCount.ToString(Messages2.FOStringNullorEmtpyConstatnt())));
            list.Add(string.Format(Messages2.CollSettTimeToRun(), TimeToRun));
            list.Add(string.Format(Messages2.CollSettTimeout(), Timeout.TotalMilliseconds.ToString(Messages2.FOStringNullorEmtpyConstatnt())));
            list.Add(string.Format(Messages2.CollSettInterHopDelay(), InterHopDelay.TotalMilliseconds.ToString(Messages2.FOStringNullorEmtpyConstatnt())));
            list.Add(string.Format(Messages2.CollSettDataFolder(), DataFolder));

            return list.ToArray();
        }

        /// <summary>
        /// Copies any changes made to the live generator object into the JSON before saving; if the
        /// object was never built, the loaded JSON is saved unchanged.
        /// </summary>
        public override void OnSerializing()
        {            
            if (_packetGenSettings != null)
                PacketGenSettingsJSON = ((SettingsBase)_packetGenSettings).SerializeAsJObject();            
        }

        /// <summary>
        /// Set to false after the first CopyFrom, so later copies leave TraceInterval as it is.
        /// </summary>
        private bool _firstCopy = true;
        
        public override void CopyFrom(Seldevel.Settings.SettingsBase copyFrom)
        {
            // The source must be a CollectorSettings; any other type gives null here, and the next
            // line then throws.
            CollectorSettings fromSettings = copyFrom as CollectorSettings;
                        
            // Clear out existing objects            
            _packetGenSettings = null;
            // Clear out the old one as existing metasettings with ref cause issues with current PG type defaults that are not CanCopy
            if (fromSettings.PacketGenSettingsJSON != null)
            {
                // The source's JSON is preferred, so generator values saved but never loaded into
                // an object still carry over.
                PacketGenSettingsJSON = JObject.FromObject(fromSettings.PacketGenSettingsJSON);
            }
            else if (fromSettings.PacketGenSettings != null)
            {
                PacketGenSettingsJSON = ((SettingsBase)fromSettings.PacketGenSettings).SerializeAsJObject();
            }
            else
            {
                PacketGenSettingsJSON = new JObject();
            }
                                    
            // Runs after the JSON is set, and the cleared _packetGenSettings makes the next read
            // rebuild the object from that JSON.
            base.CopyFrom(copyFrom);
                        
            if (_firstCopy)
            {
                TraceInterval = fromSettings.TraceInterval;             
                _firstCopy = false;
            }
        }
    }
    
}
