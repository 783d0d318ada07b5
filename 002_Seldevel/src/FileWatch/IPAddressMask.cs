using System;
using System.Net;

namespace FileWatch
{
    /// <summary>
    /// A range of addresses an alert is bound to, written as an address ("10.0.0.1"), a prefix
    /// ("10.0.0.0/8", "fd00::/8") or IPv4 with wildcard parts ("192.168.*.*").
    /// </summary>
    public class IPAddressMask
    {
        readonly byte[] address;
        readonly byte[] bits;

        public string Mask { get; }

        public IPAddressMask(string mask)
        {
            Mask = mask.Trim();
            int slash = Mask.IndexOf('/');
            if (Mask.Contains('*'))
            {
                var parts = Mask.Split('.');
                if (parts.Length != 4)
                    throw new FormatException(mask);
                address = new byte[4];
                bits = new byte[4];
                for (int i = 0; i < 4; i++)
                {
                    if (parts[i] == "*")
                        continue;
                    if (!byte.TryParse(parts[i], out address[i]))
                        throw new FormatException(mask);
                    bits[i] = 0xFF;
                }
                return;
            }
            if (!IPAddress.TryParse(slash < 0 ? Mask : Mask.Substring(0, slash), out var parsed))
                throw new FormatException(mask);
            address = parsed.GetAddressBytes();
            int prefix = address.Length * 8;
            if (slash >= 0 && (!int.TryParse(Mask.Substring(slash + 1), out prefix) || prefix < 0 || prefix > address.Length * 8))
                throw new FormatException(mask);
            bits = new byte[address.Length];
            for (int i = 0; i < bits.Length; i++)
                bits[i] = (byte)(0xFF << (8 - Math.Clamp(prefix - i * 8, 0, 8)));
        }

        public bool Matches(IPAddress candidate)
        {
            if (candidate == null)
                return false;
            if (candidate.IsIPv4MappedToIPv6)
                candidate = candidate.MapToIPv4();
            var bytes = candidate.GetAddressBytes();
            if (bytes.Length != address.Length)
                return false;
            for (int i = 0; i < bytes.Length; i++)
            {
                if ((bytes[i] & bits[i]) != (address[i] & bits[i]))
                    return false;
            }
            return true;
        }

        public override string ToString()
        {
            return Mask;
        }
    }
}
