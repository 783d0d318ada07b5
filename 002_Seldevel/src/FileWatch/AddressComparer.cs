using System.Net;
using System.Numerics;

namespace FileWatch
{
    public static class AddressComparer
    {
        /// <summary>
        /// Both the same address (an IPv4 address and its IPv6-mapped form count as one), or both absent.
        /// </summary>
        public static bool AreSame(IPAddress first, IPAddress second)
        {
            if (first == null || second == null)
                return first == second;
            return Plain(first).Equals(Plain(second));
        }

        /// <summary>
        /// No address: null, or one of the unspecified/none values.
        /// </summary>
        public static bool IsEmpty(IPAddress address)
        {
            return address == null
                || address.Equals(IPAddress.None)
                || address.Equals(IPAddress.Any)
                || address.Equals(IPAddress.IPv6Any);
        }

        /// <summary>
        /// The address as one number, for sorting.
        /// </summary>
        public static BigInteger ToNumber(IPAddress address)
        {
            return address == null ? BigInteger.Zero : new BigInteger(Plain(address).GetAddressBytes(), isUnsigned: true, isBigEndian: true);
        }

        /// <summary>
        /// The address as text; empty when there is no address.
        /// </summary>
        public static string ToText(IPAddress address)
        {
            return IsEmpty(address) ? string.Empty : address.ToString();
        }

        static IPAddress Plain(IPAddress address)
        {
            return address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address;
        }
    }
}
