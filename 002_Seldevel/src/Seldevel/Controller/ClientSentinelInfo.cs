/*
 * Holds a snapshot of one sentinel client: name, identifiers, online state, session counts, key,
 * and machine and version data. The copy constructor fills it from any IClientInfo.
 * FromSentinelInfo adds the ClientDetails that constructor leaves out, and Clone makes an
 * independent copy. DisplayString and GetDebugInfoString build short texts from Name and IsOnline.
 */
using System.Reflection;
using MagHubShared.Data_Transfer_Objects;
using Remoting;

namespace Seldevel.Controller
{
    [ObfuscationAttribute(ApplyToMembers = true)]
    [ConstructClass(ConstructType.PoolObject)]
    public class ClientSentinelInfo : IClientSentinelInfo, IClientInfo
    {
        private string name;

        private long id;

        private string uniqueId;

        private bool isOnline;

        private int openSessions;

        private int totalSessions;

        private string securityKey;

        private bool configured;

        /// <summary>
        /// DateTime.MinValue until set or copied.
        /// </summary>
        private System.DateTime lastMessageDateTime;

        private string machineId;

        private int platform;

        private string version;

        private string targetVersion;

        private bool serviceRunning;

        private string machineName;

        private string clientDetails;

        public ClientSentinelInfo()
        {
        }

        /// <summary>
        /// Copies each listed property from info; ClientDetails is not among them and stays null. A
        /// null info throws NullReferenceException on the first read.
        /// </summary>
        public ClientSentinelInfo(IClientInfo info)
        {
            Configured = info.Configured;
            Name = info.Name;
            ID = info.ID;
            UniqueID = info.UniqueID;
            IsOnline = info.IsOnline;
            OpenSessions = info.OpenSessions;
            TotalSessions = info.TotalSessions;
            SecurityKey = info.SecurityKey;
            Configured = info.Configured;
            MachineName = info.MachineName;
            LastMessageDateTime = info.LastMessageDateTime;
            MachineID = info.MachineID;
            Platform = info.Platform;
            Version = info.Version;
            TargetVersion = info.TargetVersion;
            ServiceRunning = info.ServiceRunning;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public long ID
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        public string UniqueID
        {
            get
            {
                return uniqueId;
            }
            set
            {
                uniqueId = value;
            }
        }

        public bool IsOnline
        {
            get
            {
                return isOnline;
            }
            set
            {
                isOnline = value;
            }
        }

        public int OpenSessions
        {
            get
            {
                return openSessions;
            }
            set
            {
                openSessions = value;
            }
        }

        public int TotalSessions
        {
            get
            {
                return totalSessions;
            }
            set
            {
                totalSessions = value;
            }
        }

        public string SecurityKey
        {
            get
            {
                return securityKey;
            }
            set
            {
                securityKey = value;
            }
        }

        public bool Configured
        {
            get
            {
                return configured;
            }
            set
            {
                configured = value;
            }
        }

        public System.DateTime LastMessageDateTime
        {
            get
            {
                return lastMessageDateTime;
            }
            set
            {
                lastMessageDateTime = value;
            }
        }

        public string MachineID
        {
            get
            {
                return machineId;
            }
            set
            {
                machineId = value;
            }
        }

        public int Platform
        {
            get
            {
                return platform;
            }
            set
            {
                platform = value;
            }
        }

        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        public string TargetVersion
        {
            get
            {
                return targetVersion;
            }
            set
            {
                targetVersion = value;
            }
        }

        public bool ServiceRunning
        {
            get
            {
                return serviceRunning;
            }
            set
            {
                serviceRunning = value;
            }
        }

        public string MachineName
        {
            get
            {
                return machineName;
            }
            set
            {
                machineName = value;
            }
        }

        public string ClientDetails
        {
            get
            {
                return clientDetails;
            }
            set
            {
                clientDetails = value;
            }
        }

        public string DisplayString
        {
            get
            {
                // An online client shows only its Name; an offline one gets a fixed suffix
                // appended. A null Name concatenates as empty, leaving just the suffix.
                return Name + (IsOnline ? string.Empty : aka.Messages2.lk());
            }
        }

        public static ClientSentinelInfo FromSentinelInfo(SentinelInfo s)
        {
            // The SentinelInfo goes through the IClientInfo constructor, and ClientDetails is
            // copied separately because that constructor skips it.
            ClientSentinelInfo clientSentinelInfo = new ClientSentinelInfo(s);
            clientSentinelInfo.ClientDetails = s.ClientDetails;
            return clientSentinelInfo;
        }

        public ClientSentinelInfo Clone()
        {
            // MemberwiseClone copies shallowly, but every field is a string or a value type, so
            // the clone shares nothing mutable with the original.
            return (ClientSentinelInfo)MemberwiseClone();
        }

        public string GetDebugInfoString()
        {
            // Label, Name and a separator, then one of two fixed texts chosen by IsOnline.
            return aka.Messages2.lL() + Name + aka.Messages2.ah() + (IsOnline ? aka.Messages2.lM() : aka.Messages2.ll());
        }
    }
}
