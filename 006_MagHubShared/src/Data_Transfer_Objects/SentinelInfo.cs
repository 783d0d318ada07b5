using System;
using System.Reflection;

namespace MagHubShared.Data_Transfer_Objects
{
    [Obfuscation(ApplyToMembers = true)]
    public class SentinelInfo : IClientInfo
    {
        public long ID { get; set; }
        public string UniqueID { get; set; }
        public string MachineID { get; set; }
        public string MachineName { get; set; }
        public string Name { get; set; }
        public bool IsOnline { get; set; }
        public int OpenSessions { get; set; }
        public int TotalSessions { get; set; }
        public string SecurityKey { get; set; }
        public bool Configured { get; set; }
        public DateTime LastMessageDateTime { get; set; }
        public int Platform { get; set; }
        public string Version { get; set; }
        public string TargetVersion { get; set; }
        public bool ServiceRunning { get; set; }
        public string ClientDetails { get; set; }
    }
}
