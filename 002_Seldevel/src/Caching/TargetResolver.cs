using System.Net;
using System.Net.Sockets;

namespace Caching
{
    /// <summary>
    /// A trace target as the user wrote it: an address, used as it is, or a host name to resolve (to an IPv6
    /// address only, when asked for).
    /// </summary>
    public class TargetResolver
    {
        private readonly string _target;
        private IPAddress _address;

        private TargetResolver(string target, bool ipv6)
        {
            _target = target?.Trim() ?? string.Empty;
            HostName = _target.Trim('[', ']');
            StaticIPAddress = IPAddress.TryParse(HostName, out var address) ? address : IPAddress.None;
            _address = StaticIPAddress;
            TypeFilter = ipv6 ? AddressType.IPv6 : AddressType.Any;
        }

        public static TargetResolver A(string target, bool ipv6)
        {
            return new TargetResolver(target, ipv6);
        }

        public string HostName { get; }

        /// <summary>
        /// The target's address when it is written as one, else <see cref="IPAddress.None"/>.
        /// </summary>
        public IPAddress StaticIPAddress { get; }

        public AddressType TypeFilter { get; }

        public string TypeFilterDescription => TypeFilter == AddressType.IPv6 ? aka.Messages2.IPv6Label() : aka.Messages2.IPv4Label();

        public AddressFamily HostProtocol => TypeFilter == AddressType.IPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.Unspecified;

        /// <summary>
        /// The target as written.
        /// </summary>
        public string F()
        {
            return _target;
        }

        public string b()
        {
            return HostName;
        }

        /// <summary>
        /// The target's address: the written one, or the one resolved and set with <see cref="A(IPAddress)"/>.
        /// </summary>
        public IPAddress E()
        {
            return _address;
        }

        public void A(IPAddress address)
        {
            _address = address;
        }
    }
}
