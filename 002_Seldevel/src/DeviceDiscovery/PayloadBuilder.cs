using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace DeviceDiscovery
{
    public static class PayloadBuilder
    {
        /// <summary>
        /// A probe payload of <paramref name="size"/> bytes: the cargo repeated, or spaces when there is none.
        /// </summary>
        public static byte[] Build(int size, byte[] cargo)
        {
            var payload = new byte[Math.Max(0, size)];
            for (int i = 0; i < payload.Length; i++)
                payload[i] = cargo == null || cargo.Length == 0 ? (byte)' ' : cargo[i % cargo.Length];
            return payload;
        }

        /// <summary>
        /// The interface's first unicast address of the family, or null.
        /// </summary>
        public static IPAddress InterfaceAddress(NetworkInterface networkInterface, AddressFamily family)
        {
            return networkInterface.GetIPProperties().UnicastAddresses
                .Select(unicast => unicast.Address)
                .FirstOrDefault(address => address.AddressFamily == family);
        }
    }
}
