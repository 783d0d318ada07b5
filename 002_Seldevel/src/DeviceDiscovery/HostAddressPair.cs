/*
 * Pairs an IP address with a physical address; both are set once in the constructor and cannot be
 * changed from outside.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace DeviceDiscovery
{
    public class HostAddressPair
    {
        public HostAddressPair(IPAddress ip, PhysicalAddress mac)
        {
            Address = ip;
            MacAddress = mac;
        }

        public IPAddress Address { get; private set; }
        public PhysicalAddress MacAddress { get; private set; }
    }
}
