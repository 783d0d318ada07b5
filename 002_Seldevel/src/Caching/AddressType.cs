using System.Net.Sockets;

namespace Caching
{
    /// <summary>
    /// Which addresses a target may resolve to.
    /// </summary>
    public enum AddressType
    {
        Any = 0,
        IPv4 = 1,
        IPv6 = 2
    }

    public static class AddressTypeExtensions
    {
        public static AddressType GetAddressType(this AddressFamily family)
        {
            switch (family)
            {
                case AddressFamily.InterNetwork:
                    return AddressType.IPv4;
                case AddressFamily.InterNetworkV6:
                    return AddressType.IPv6;
                default:
                    return AddressType.Any;
            }
        }
    }
}
