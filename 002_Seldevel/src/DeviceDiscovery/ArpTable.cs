using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace DeviceDiscovery
{
    /// <summary>
    /// The system's ARP table (/proc/net/arp): the address and MAC address of each neighbour it has resolved.
    /// </summary>
    public class ArpTable : IProbeResults
    {
        private const string TablePath = "/proc/net/arp";
        private const int Complete = 0x2;

        public IList<HostAddressPair> GetEntries()
        {
            var entries = new List<HostAddressPair>();
            // IP address, HW type, Flags, HW address, Mask, Device
            foreach (var line in File.ReadLines(TablePath).Skip(1))
            {
                var fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length > 3
                    && int.TryParse(fields[2].Replace("0x", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int flags) && (flags & Complete) != 0
                    && IPAddress.TryParse(fields[0], out var address) && PhysicalAddress.TryParse(fields[3], out var mac))
                    entries.Add(new HostAddressPair(address, mac));
            }
            return entries;
        }
    }
}
