/*
 * Declares the probe vocabulary: enums for routing mode, protocol, status, run state, level and
 * detail, plus interfaces for running a probe, describing it and resolving names. Every enum here
 * gives explicit values starting at 0, so an unset field holds the first listed value.
 */
using System;
using System.Net;
using System.Net.Sockets;
using ErrorReporting;
using IcmpSockets;
using Seldevel.Common;

namespace Caching
{
    public enum ProbeMode
    {
        Direct = 0,
        Relayed = 1
    }

    public enum ProbeProtocol
    {
        Icmp = 0,
        Udp = 1,
        Tcp = 2
    }

    public interface IProbeRunner
    {
        void Execute();
    }

    public interface IProbeInfo
    {
        ProductOS GetOperatingSystem();
        ProbeSettings GetSettings();
        ChartKind GetInfo();
        string GetName();
        string GetVersion();
        string GetBuildId();
        string GetPlatform();
    }

    /// <summary>
    /// Backed by byte, so each value takes one byte of storage; Absent is the zero default.
    /// </summary>
    public enum ProbeStatus : byte
    {
        Absent = 0,
        Present = 1
    }

    public delegate void FailureHandler(Exception exception);

    public interface IDnsResolver
    {
        string[] ReverseLookup(IPAddress address, bool useCache);
        IPAddress[] ResolveHost(string hostName, AddressFamily addressFamily);
    }

    public enum RunState
    {
        Idle = 0,
        Starting = 1,
        Running = 2,
        Stopping = 3,
        Stopped = 4
    }

    public enum ProbeLevel
    {
        Low = 0,
        Medium = 1,
        High = 2
    }

    public enum ProbeDetail
    {
        Minimal = 0,
        Standard = 1,
        Full = 2
    }
}
