// Stand-in for MacAddressVendorLookup (not served): finds the vendor of a MAC address in the IEEE's table of
// address blocks (MA-L, the first three bytes), read from Debian's ieee-data package instead of a bundled binary table.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace MacAddressVendorLookup
{
    // The vendor table: the IEEE OUI list as ieee-data installs it.
    public static class ManufBinResource
    {
        public const string TablePath = "/usr/share/ieee-data/oui.txt";

        public static Task<Stream> GetStream()
        {
            return Task.FromResult<Stream>(File.OpenRead(TablePath));
        }
    }

    public class MacVendorInfo
    {
        public MacVendorInfo(string organization)
        {
            Organization = organization;
        }

        public string Organization { get; }
    }

    // Reads the table's "00-1B-63   (hex)		Apple, Inc." lines: each block's first three bytes and its organization.
    public class MacVendorBinaryReader
    {
        internal readonly Dictionary<int, MacVendorInfo> Vendors = new Dictionary<int, MacVendorInfo>();

        public async Task Init(Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    int hex = line.IndexOf("(hex)");
                    if (hex >= 8 && int.TryParse(line.Substring(0, 8).Replace("-", ""), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int prefix))
                        Vendors[prefix] = new MacVendorInfo(line.Substring(hex + 5).Trim());
                }
            }
        }
    }

    public class AddressMatcher
    {
        private readonly MacVendorBinaryReader _reader;

        public AddressMatcher(MacVendorBinaryReader reader)
        {
            _reader = reader;
        }

        // The vendor of the address's block, or null when the table has none.
        public MacVendorInfo FindInfo(PhysicalAddress address)
        {
            var bytes = address?.GetAddressBytes();
            if (bytes == null || bytes.Length < 3)
                return null;
            _reader.Vendors.TryGetValue(bytes[0] << 16 | bytes[1] << 8 | bytes[2], out var info);
            return info;
        }
    }
}
