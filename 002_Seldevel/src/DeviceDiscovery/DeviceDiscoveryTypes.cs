/*
 * Declares device-discovery plumbing: callbacks for packet generators, scan results and timed
 * samples, interfaces for probe results, address resolution, endpoints and pinging, and two unsafe
 * structs holding raw native pointers. Both structs need code compiled with unsafe enabled.
 * Copying either one copies its pointers, not the memory they point to.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Licensing;
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace DeviceDiscovery
{
    public delegate void PacketGeneratorHandler(IPacketGenerator packetGenerator);

    /// <summary>
    /// HeaderPointer leads to a NativeHeader, which gives its own BasePointer and Size. DataLength
    /// is unsigned, unlike the int Offset and Capacity.
    /// </summary>
    public unsafe struct NativeBuffer
    {
        public void* DataPointer;
        public uint DataLength;
        public NativeHeader* HeaderPointer;
        public int Offset;
        public IntPtr NativeHandle;
        public int Flags;
        public int Capacity;
    }

    public enum PairSlot
    {
        Primary = 0,
        Secondary = 1
    }

    public delegate void PacketRecordHandler(ScanResultArgs args);

    public interface IProbeResults
    {
        IList<HostAddressPair> GetEntries();
    }

    public interface IAddressResolver : IDisposable
    {
        string[] ResolveAddresses(IPAddress address, bool useCache);
    }

    public delegate void PacketGeneratorMessageHandler(IPacketGenerator packetGenerator, string id);

    public delegate IMetaStuff PacketGeneratorFactory(PacketGenInfo genInfo, IPacketGeneratorSettings genSettings);

    public delegate void TimedSampleHandler(TimeSpan duration, bool success, DateTime timestamp);

    public unsafe struct NativeHeader
    {
        public void* BasePointer;
        public int Size;
    }

    public interface IEndpoint
    {
        IPAddress GetAddress();
        ushort GetPort();
    }

    public interface IPingClient : IDisposable
    {
        /// <summary>
        /// ttl and typeOfService are bytes, so each is limited to 0 through 255.
        /// </summary>
        Task<PingResult> ProbeAsync(IPAddress destination, IPAddress source, byte ttl, byte typeOfService, int timeout, byte[] payload, CancellationToken cancellationToken);
    }
}
