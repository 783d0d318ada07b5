using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using DeviceDiscovery;

namespace IcmpSockets
{
    /// <summary>
    ///     The ICMP sockets of <see cref="IcmpSocketClient" />, called by their handles the way the C socket calls are:
    ///     a failed call returns -1 and leaves its errno for Marshal.GetLastWin32Error.
    /// </summary>
    internal static class NativeSocket
    {
        private const int BadFileDescriptor = 9;

        private static readonly ConcurrentDictionary<IntPtr, Socket> Sockets = new ConcurrentDictionary<IntPtr, Socket>();

        public static IntPtr CreateIcmpSocket(SocketType socketType)
        {
            return CreateSocket(AddressFamily.InterNetwork, socketType, ProtocolType.Icmp);
        }

        public static IntPtr CreateIcmpv6Socket(SocketType socketType)
        {
            return CreateSocket(AddressFamily.InterNetworkV6, socketType, ProtocolType.IcmpV6);
        }

        public static IntPtr CreateSocket(AddressFamily family, SocketType socketType, ProtocolType protocol)
        {
            var socket = new Socket(family, socketType, protocol);
            // Bound to the wildcard address, as an unbound socket is for the C calls, so that it can receive before it sends
            socket.Bind(new IPEndPoint(family == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, 0));
            Sockets[socket.Handle] = socket;
            return socket.Handle;
        }

        public static void Close(IntPtr handle)
        {
            if (Sockets.TryRemove(handle, out var socket))
                socket.Close();
        }

        public static int SetSocketOption(IntPtr handle, SocketOptionLevel level, SocketOptionName name, ref int value, int size)
        {
            var optionValue = value;
            return Call(handle, socket => {
                socket.SetSocketOption(level, name, optionValue);
                return 0;
            });
        }

        public static int SendTo(IntPtr handle, byte[] data, IPAddress target, AddressFamily family)
        {
            return Call(handle, socket => socket.SendTo(data, new IPEndPoint(target, 0)));
        }

        public static int ReceiveFrom(IntPtr handle, AddressFamily family, byte[] buffer, out IPAddress sender, out ushort port)
        {
            EndPoint remote = new IPEndPoint(family == AddressFamily.InterNetwork ? IPAddress.Any : IPAddress.IPv6Any, 0);
            var received = Call(handle, socket => socket.ReceiveFrom(buffer, ref remote));
            sender = ((IPEndPoint)remote).Address;
            port = (ushort)((IPEndPoint)remote).Port;
            return received;
        }

        // Where the ID and sequence of our echo request start: after the IPv4 header of a reply,
        // and past the ICMP and IP headers quoted in a time-exceeded message
        public static short GetHeaderLength(IcmpPackets.IcmpType type)
        {
            return type == IcmpPackets.IcmpType.EchoReply
                ? IcmpPackets.Ipv4HeaderLength
                : (short)(IcmpPackets.Ipv4HeaderLength + IcmpPackets.Ipv4IcmpLength);
        }

        public static short GetHeaderLength(IcmpPackets.Icmpv6Type type)
        {
            return type == IcmpPackets.Icmpv6Type.EchoReply ? (short)0 : IcmpPackets.Ipv6ExtendedLength;
        }

        private static int Call(IntPtr handle, Func<Socket, int> call)
        {
            int error;
            try
            {
                if (Sockets.TryGetValue(handle, out var socket))
                    return call(socket);
                error = BadFileDescriptor;
            }
            catch (SocketException e)
            {
                error = e.NativeErrorCode;
            }
            catch (ObjectDisposedException)
            {
                error = BadFileDescriptor;
            }
            Marshal.SetLastPInvokeError(error);
            return -1;
        }
    }
}
