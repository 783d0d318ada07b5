using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DeviceDiscovery
{
    /// <summary>
    /// The devices one discovery run has found, one for each address, in the order found. Its handlers hear of each
    /// device added (<see cref="PairSlot.Secondary"/>) and each one changed (<see cref="PairSlot.Primary"/>).
    /// </summary>
    public class DeviceRegistry
    {
        private readonly object _lock = new object();
        private readonly List<DeviceInfo> _devices = new List<DeviceInfo>();
        private readonly Dictionary<IPAddress, DeviceInfo> _byAddress = new Dictionary<IPAddress, DeviceInfo>();
        private PacketRecordHandler _resultReceived;

        /// <summary>
        /// Adds the device that <paramref name="create"/> makes for a new address (none when it is null), or lets
        /// <paramref name="update"/> change the one already there, which says whether it changed anything.
        /// </summary>
        public void A(IPAddress address, Func<DeviceInfo> create, Func<DeviceInfo, bool> update, long sentinelId)
        {
            lock (_lock)
            {
                var args = new ScanResultArgs { Timestamp = DateTime.UtcNow.Ticks };
                if (_byAddress.TryGetValue(address, out var device))
                {
                    if (!update(device))
                        return;
                    args.Key = PairSlot.Primary;
                    args.Index = _devices.IndexOf(device);
                }
                else
                {
                    if (create == null)
                        return;
                    device = create();
                    _byAddress.Add(address, device);
                    _devices.Add(device);
                    args.Key = PairSlot.Secondary;
                    args.Index = _devices.Count - 1;
                }
                args.Device = device;
                _resultReceived?.Invoke(args);
            }
        }

        /// <summary>
        /// The devices found so far.
        /// </summary>
        public IEnumerable<DeviceInfo> A()
        {
            lock (_lock)
                return _devices.ToArray();
        }

        /// <summary>
        /// The addresses of the devices found so far, as text.
        /// </summary>
        public IEnumerable<string> B()
        {
            return A().Select(device => device.IPAddressText);
        }

        public void A(PacketRecordHandler handler)
        {
            lock (_lock)
                _resultReceived += handler;
        }

        public void a(PacketRecordHandler handler)
        {
            lock (_lock)
                _resultReceived -= handler;
        }

        /// <summary>
        /// Forgets the devices found.
        /// </summary>
        public void a()
        {
            lock (_lock)
            {
                _devices.Clear();
                _byAddress.Clear();
            }
        }
    }
}
