using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using DeviceDiscovery;

namespace App.Metrics
{
    /// <summary>
    ///     Contains Networking Sockets for Network Interface
    /// </summary>
    public class InterfaceSockets : IDisposable
    {
        private readonly NetworkInterface _iface;
        private readonly IPAddress _ipv4Addr;
        private readonly IPAddress _ipv6Addr;
        private Socket _v4Socket;
        private Socket _v6Socket;

        public InterfaceSockets(NetworkInterface iface)
        {
            _iface = iface;
            _ipv4Addr = PayloadBuilder.InterfaceAddress(_iface, AddressFamily.InterNetwork);
            _ipv6Addr = PayloadBuilder.InterfaceAddress(_iface, AddressFamily.InterNetworkV6);
        }

        public bool MatchesInterfaceId(string id)
        {
            return _iface.Id == id;
        }

        public Socket GetSocket(AddressFamily targetFamily)
        {
            return targetFamily == AddressFamily.InterNetwork ? GetIPv4 : GetIPv6;
        }

        private Socket GetIPv4
        {
            get
            {
                if (_v4Socket == null)
                {
                    _v4Socket = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                        ? new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp)
                        : new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
                    if (_ipv4Addr != null)
                        _v4Socket.Bind(new IPEndPoint(_ipv4Addr, 0));
                }
                _v4Socket.Blocking = false;
                return _v4Socket;
            }
        }

        private Socket GetIPv6
        {
            get
            {
                if (_v6Socket == null)
                {
                    _v6Socket = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                        ? new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.IcmpV6)
                        : new Socket(AddressFamily.InterNetworkV6, SocketType.Raw, ProtocolType.IcmpV6);
                    if (_ipv6Addr != null)
                        _v6Socket.Bind(new IPEndPoint(_ipv6Addr, 0));
                }
                _v6Socket.Blocking = false;
                return _v6Socket;
            }
        }

        public void Dispose()
        {
            _v4Socket?.Dispose();
            _v6Socket?.Dispose();
        }
    }
}
