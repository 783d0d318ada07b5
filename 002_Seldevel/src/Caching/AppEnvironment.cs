using System;
using System.IO;
using Seldevel.Common;
using Utils;

namespace Caching
{
    /// <summary>
    /// The running program: product, machine, user and version.
    /// </summary>
    public class AppEnvironment
    {
        static readonly AppEnvironment current = new AppEnvironment();

        readonly Version version = typeof(AppEnvironment).Assembly.GetName().Version;

        public static AppEnvironment Current()
        {
            return current;
        }

        /// <summary>
        /// The product is the macOS one (the app's AppInfo says Mac too), whatever system runs it.
        /// </summary>
        public ProductOS GetProductOS()
        {
            return ProductOS.Mac;
        }

        /// <summary>
        /// A stable id of this machine: the system's machine-id where there is one, else its name.
        /// </summary>
        public string GetMachineId()
        {
            const string machineIdFile = "/etc/machine-id";
            return File.Exists(machineIdFile) ? File.ReadAllText(machineIdFile).Trim() : Environment.MachineName;
        }

        public string GetMachineName()
        {
            return Environment.MachineName;
        }

        public string GetUserName()
        {
            return Environment.UserName;
        }

        public string GetVersion()
        {
            return version.ToString(3);
        }

        public string GetBuild()
        {
            return version.Revision.ToString();
        }

        /// <summary>
        /// The key a session file saved here is marked with: this machine's id.
        /// </summary>
        public string GetExportKey()
        {
            return GetMachineId();
        }

        public DateTime GetNow()
        {
            return Clock.Now;
        }

        public Zone GetZone()
        {
            return new Zone(TimeZoneInfo.Local);
        }

        /// <summary>
        /// The local time zone: its name and its offset from UTC now.
        /// </summary>
        public class Zone
        {
            readonly TimeZoneInfo zone;

            public Zone(TimeZoneInfo zone)
            {
                this.zone = zone;
            }

            public string GetName()
            {
                return zone.StandardName;
            }

            public TimeSpan GetOffset()
            {
                return zone.GetUtcOffset(DateTime.UtcNow);
            }
        }
    }
}
