/*
 * Holds data about one device tied to a sentinel's numeric ID: its IP, MAC address and vendor
 * text, host name, response latency, and lists of discovery protocols and descriptions. Each value
 * is stored exactly as given, and nothing parses or checks the address strings.
 */
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class SentinelLndDeviceDataArgs : ISentinelLndDeviceDataArgs
    {
        private long sentinelId;

        private string ip;

        private string macVendorInfo;

        private string macAddress;

        /// <summary>
        /// Stored as a float with no unit or range enforced here.
        /// </summary>
        private float responseLatency;

        /// <summary>
        /// Both array properties hand out the stored array itself, so element changes through one
        /// holder show everywhere, and null stays possible.
        /// </summary>
        private string[] discoveryProtocols;

        private string[] descriptions;

        private string hostname;

        public long SentinelID
        {
            get
            {
                return sentinelId;
            }
            set
            {
                sentinelId = value;
            }
        }

        public string IP
        {
            get
            {
                return ip;
            }
            set
            {
                ip = value;
            }
        }

        public string MacVendorInfo
        {
            get
            {
                return macVendorInfo;
            }
            set
            {
                macVendorInfo = value;
            }
        }

        public string MacAddress
        {
            get
            {
                return macAddress;
            }
            set
            {
                macAddress = value;
            }
        }

        public float ResponseLatency
        {
            get
            {
                return responseLatency;
            }
            set
            {
                responseLatency = value;
            }
        }

        public string[] DiscoveryProtocols
        {
            get
            {
                return discoveryProtocols;
            }
            set
            {
                discoveryProtocols = value;
            }
        }

        public string[] Descriptions
        {
            get
            {
                return descriptions;
            }
            set
            {
                descriptions = value;
            }
        }

        public string Hostname
        {
            get
            {
                return hostname;
            }
            set
            {
                hostname = value;
            }
        }
    }
}
