using System.Collections.Generic;

namespace C
{
    /// <summary>
    /// The system report of an exception bundle: what the platform's report (Controls.SystemInfoReport) reads about the
    /// machine and the process, as labelled lines, and the running applications.
    /// </summary>
    public abstract class SystemReportBase
    {
        public string CpuInfo;
        public string HostSummary;
        public string FixedDrives;
        public string ManagedMemory;
        public string PrivateMemory;
        public string TotalMemory;
        public string PhysicalMemory;
        public string FreeMemory;
        public string MemoryUsedPercent;
        public string StopwatchInfo;
        public string ClrVersion;
        public string TimeZoneDescription;
        public string CommandLine;
        public string OsVersion;
        public string UserDisplayName;
        public string Locale;
        public string AppDirectory;
        public string BaseDirectory;
        public string InstallDirectory;
        public string SystemUptime;
        public string ProcessUptime;
        public List<string> RunningApplications;

        public virtual List<KeyValuePair<string, string>> BuildReport()
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("OS Version", OsVersion),
                new KeyValuePair<string, string>("CPU", CpuInfo),
                new KeyValuePair<string, string>("Host", HostSummary),
                new KeyValuePair<string, string>("Fixed Drives", FixedDrives),
                new KeyValuePair<string, string>("Managed Memory", ManagedMemory),
                new KeyValuePair<string, string>("Private Memory", PrivateMemory),
                new KeyValuePair<string, string>("Total Memory", TotalMemory),
                new KeyValuePair<string, string>("Physical Memory", PhysicalMemory),
                new KeyValuePair<string, string>("Free Memory", FreeMemory),
                new KeyValuePair<string, string>("Memory Used", MemoryUsedPercent),
                new KeyValuePair<string, string>("Stopwatch", StopwatchInfo),
                new KeyValuePair<string, string>("CLR Version", ClrVersion),
                new KeyValuePair<string, string>("Time Zone", TimeZoneDescription),
                new KeyValuePair<string, string>("Command Line", CommandLine),
                new KeyValuePair<string, string>("User", UserDisplayName),
                new KeyValuePair<string, string>("Locale", Locale),
                new KeyValuePair<string, string>("App Directory", AppDirectory),
                new KeyValuePair<string, string>("Base Directory", BaseDirectory),
                new KeyValuePair<string, string>("Install Directory", InstallDirectory),
                new KeyValuePair<string, string>("System Uptime", SystemUptime),
                new KeyValuePair<string, string>("Process Uptime", ProcessUptime)
            };
        }
    }
}
