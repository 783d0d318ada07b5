/*
 * Flattens a DeviceInfo into plain strings, string arrays and a latency value. The value of
 * aka.Messages2.F() replaces each missing text field and an empty array replaces each missing
 * list; the parameterless constructor leaves every field at its default.
 */
using DeviceDiscovery;

namespace Seldevel.NetworkDiscovery
{
    [System.Reflection.Obfuscation(ApplyToMembers=true)]
    public class DiscoveredDeviceInfoDTO
    {
        private string _ipString;
        private string _macAddressString;
        private string _macVendorInfo;
        private string[] _discoveryProtocols;
        private string[] _descriptions;
        private string _hostname;
        private float _responseLatency;

        public DiscoveredDeviceInfoDTO()
        { }
        /// <summary>
        /// A null deviceInfo throws NullReferenceException on the first member access. Text fields
        /// fall back to aka.Messages2.F(), list fields fall back to an empty array, and the latency
        /// is copied without a fallback.
        /// </summary>
        public DiscoveredDeviceInfoDTO(DeviceInfo deviceInfo)
        {
            this.IPString = deviceInfo.IPAddressText ?? aka.Messages2.F();
            this.MacAddressString = deviceInfo.MacAddressText ?? aka.Messages2.F();
            this.MacVendorInfo = deviceInfo.Vendor ?? aka.Messages2.F();
            this.DiscoveryProtocols = deviceInfo.ProtocolList ?? new string[] { };
            this.Descriptions = deviceInfo.DescriptionList ?? new string[] { };
            this.Hostname = deviceInfo.Hostname ?? aka.Messages2.F();
            this.ResponseLatency = deviceInfo.PingLatency;
        }

        public string IPString { get => _ipString; set => _ipString = value; }
        public string MacAddressString { get => _macAddressString; set => _macAddressString = value; }
        public string MacVendorInfo { get => _macVendorInfo; set => _macVendorInfo = value; }
        public string[] DiscoveryProtocols { get => _discoveryProtocols; set => _discoveryProtocols = value; }
        public string[] Descriptions { get => _descriptions; set => _descriptions = value; }
        public string Hostname { get => _hostname; set => _hostname = value; }
        public float ResponseLatency { get => _responseLatency; set => _responseLatency = value; }
    }
}
