/*
 * Contract describing a sentinel to the client: fifteen Member-numbered properties give its ids,
 * name and machine name, online, configured and service-running flags, session counts, security
 * key, last message time, platform, version and target version. DisplayString is read-only and
 * carries no Member number.
 */
using System;
using System.Reflection;
using Remoting;

namespace Seldevel.Controller
{
    [Obfuscation(ApplyToMembers = true)]
    [Contract(1)]
    public interface IClientSentinelInfo
    {
        [Member(1)]
        long ID { get; set; }

        [Member(2)]
        string UniqueID { get; set; }

        [Member(3)]
        string MachineID { get; set; }

        [Member(4)]
        string Name { get; set; }

        [Member(5)]
        bool IsOnline { get; set; }

        /// <summary>
        /// Open and total session counts are kept as two separate ints.
        /// </summary>
        [Member(6)]
        int OpenSessions { get; set; }

        [Member(7)]
        int TotalSessions { get; set; }

        [Member(8)]
        string SecurityKey { get; set; }

        [Member(9)]
        bool Configured { get; set; }

        [Member(10)]
        DateTime LastMessageDateTime { get; set; }

        /// <summary>
        /// Platform is a plain int here, not an enum type.
        /// </summary>
        [Member(11)]
        int Platform { get; set; }

        [Member(12)]
        string Version { get; set; }

        [Member(13)]
        string TargetVersion { get; set; }

        [Member(14)]
        bool ServiceRunning { get; set; }

        [Member(15)]
        string MachineName { get; set; }

        string DisplayString { get; }
    }
}
