using System;

namespace MagHubShared.Data_Transfer_Objects
{
    /// <summary>
    /// An agent (sentinel) as the hub knows it, and as an agent describes itself.
    /// </summary>
    public interface IClientInfo
    {
        long ID { get; set; }
        string UniqueID { get; set; }
        string MachineID { get; set; }
        string MachineName { get; set; }
        string Name { get; set; }
        bool IsOnline { get; set; }
        int OpenSessions { get; set; }
        int TotalSessions { get; set; }
        string SecurityKey { get; set; }
        bool Configured { get; set; }
        DateTime LastMessageDateTime { get; set; }
        int Platform { get; set; }
        string Version { get; set; }
        string TargetVersion { get; set; }
        bool ServiceRunning { get; set; }
    }
}
