/*
 * Gathers macOS host, hardware, memory, process and environment details into a diagnostic report
 * that extends a shared base report. CreateCollector builds an instance and runs LoadData, which
 * fills each field through SafeSet, so a probe that throws stores its exception message instead of
 * stopping the rest. Values come from native calls: sysctlbyname for kernel and hardware keys, the
 * IOKit platform expert for the serial number and UUID, and SystemConfiguration and Foundation for
 * the computer and user names. Further values come from .NET process and environment APIs.
 * BuildReport then appends the four fields declared here, after the base entries, as label and
 * value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using AppKit;
using Foundation;
using AppShell;
using A;
using App.Platform;
using CoreFoundation;

namespace Controls
{
    public class SystemInfoReport : global::C.SystemReportBase
    {
        /// <summary>
        /// Extra fields that LoadData fills and BuildReport appends in this order.
        /// </summary>
        public string HardwareModel;
        public string SerialNumber;
        public string HardwareUuid;
        public string CpuBrand;


        /// <summary>
        /// Both Foundation functions return NSString handles, which GetUserDisplayName turns into
        /// managed strings.
        /// </summary>
        [DllImport("/System/Library/Frameworks/Foundation.framework/Foundation")]
        public static extern IntPtr NSFullUserName();
        [DllImport("/System/Library/Frameworks/Foundation.framework/Foundation")]
        public static extern IntPtr NSUserName();


        /// <summary>
        /// GetComputerName calls this with a null store and a null encoding output.
        /// </summary>
        [DllImport("/System/Library/Frameworks/SystemConfiguration.framework/SystemConfiguration")]
        public static extern IntPtr SCDynamicStoreCopyComputerName(IntPtr store, IntPtr encoding);


        /// <summary>
        /// GetIoRegistryString uses these IOKit functions together: it matches a service, reads one
        /// of its properties, then releases the service object.
        /// </summary>
        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        private static extern uint IOServiceGetMatchingService(uint masterPort, IntPtr matching);


        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        private static extern IntPtr IOServiceMatching(string s);


        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        private static extern IntPtr IORegistryEntryCreateCFProperty(uint entry, IntPtr key, IntPtr allocator, uint options);


        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit")]
        private static extern int IOObjectRelease(uint obj);

        /// <summary>
        /// This pointer-based overload is used by ReadSysctlBytes, where the length lives in
        /// unmanaged memory.
        /// </summary>
        [DllImport("/usr/lib/libSystem.dylib")]
        internal static extern int sysctlbyname([MarshalAs(UnmanagedType.LPStr)] string property, IntPtr output, IntPtr oldLen, IntPtr newp, uint newlen);

        /// <summary>
        /// GetSysctlString and GetSysctlNumber use this array overload; a null array with len 0
        /// asks only for the needed size.
        /// </summary>
        [DllImport("/usr/lib/libSystem.dylib")]
        internal static extern int sysctlbyname([MarshalAs(UnmanagedType.LPStr)] string property, byte[] output, ref long oldLen, IntPtr newp, uint newlen);

        /// <summary>
        /// Any exception from the probe is caught and its message is stored as the field value, so
        /// the report shows the error text in place of the data.
        /// </summary>
        private static void SafeSet(ref string destination, Func<string> input)
        {
            try
            {
                destination = input();
            }
            catch (Exception ex)
            {
                destination = ex.Message;
            }
        }
        public override List<KeyValuePair<string, string>> BuildReport()
        {
            // Base entries come first, and the four macOS-specific rows are appended after them.
            var retVal = base.BuildReport();
            retVal.Add(new KeyValuePair<string, string>(StringTable.HardwareModelLabel(), HardwareModel));
            retVal.Add(new KeyValuePair<string, string>(StringTable.SerialNumberLabel(), SerialNumber));
            retVal.Add(new KeyValuePair<string, string>(StringTable.HardwareUuidLabel(), HardwareUuid));
            retVal.Add(new KeyValuePair<string, string>(StringTable.CpuBrandLabel(), CpuBrand));
            return retVal;
        }

        /// <summary>
        /// Fills the base and local fields in this order. Each probe runs on its own, so one
        /// failing native call leaves the others intact.
        /// </summary>
        private void LoadData()
        {
            SafeSet(ref CpuInfo, GetCpuInfo);
            SafeSet(ref HostSummary, GetHostSummary);
            SafeSet(ref FixedDrives, GetFixedDrives);
            SafeSet(ref ManagedMemory, GetManagedMemory);
            SafeSet(ref PrivateMemory, GetPrivateMemory);
            SafeSet(ref TotalMemory, GetTotalMemory);
            SafeSet(ref PhysicalMemory, GetPhysicalMemory);
            SafeSet(ref FreeMemory, GetFreeMemory);
            SafeSet(ref MemoryUsedPercent, GetMemoryUsedPercent);
            SafeSet(ref StopwatchInfo, GetStopwatchInfo);
            SafeSet(ref ClrVersion, GetClrVersion);
            SafeSet(ref TimeZoneDescription, GetTimeZoneInfo);
            SafeSet(ref CommandLine, () => string.Join(StringTable.ValueSeparator(), Environment.GetCommandLineArgs()));
            SafeSet(ref OsVersion, GetOsVersion);
            SafeSet(ref HardwareModel, GetHardwareModel);
            SafeSet(ref SerialNumber, GetSerialNumber);
            SafeSet(ref HardwareUuid, GetHardwareUuid);
            SafeSet(ref CpuBrand, GetCpuBrand);
            SafeSet(ref UserDisplayName, GetUserDisplayName);
            SafeSet(ref Locale, GetLocale);
            SafeSet(ref AppDirectory, GetAppDirectory);
            SafeSet(ref BaseDirectory, GetBaseDirectory);
            SafeSet(ref InstallDirectory, GetInstallDirectory);
            SafeSet(ref SystemUptime, () => GetSystemUptime().ToString());
            SafeSet(ref ProcessUptime, () => GetProcessUptime().ToString());
            // Not wrapped in SafeSet, because GetRunningApplications catches its own errors and
            // returns a one-item list holding the message.
            RunningApplications = GetRunningApplications();
        }

        List<string> GetRunningApplications()
        {
            try
            {
                // Each running application becomes one line joining its process id, localized name
                // and executable path, with a not-available marker when the name or path is
                // missing.
                return NSWorkspace.SharedWorkspace.RunningApplications.Select(v => string.Join(StringTable.GetString566(), new string[] { v.ProcessIdentifier.ToString(), v.LocalizedName ?? StringTable.NotAvailable(), v.ExecutableUrl?.Path ?? StringTable.NotAvailable() })).ToList();
            }
            catch (Exception ex)
            {
                var retVal = new List<string>();
                retVal.Add(StringTable.ErrorPrefix() + ex.Message);
                return retVal;
            }
        }

        /// <summary>
        /// Runs LoadData before returning, so the collector's fields are populated at once.
        /// </summary>
        public static SystemInfoReport CreateCollector()
        {
            var retVal = new SystemInfoReport();
            retVal.LoadData();
            return retVal;
        }
        public static string GetOsVersion() => NSProcessInfo.ProcessInfo.OperatingSystemVersionString;
        public static string GetAppDirectory() => Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        public static string GetBaseDirectory() => Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
        public static string GetInstallDirectory() => Path.GetDirectoryName(AppHost.AppDataDirectory);
        /// <summary>
        /// Joins the language and country codes with a list separator.
        /// </summary>
        public static string GetLocale() => NSLocale.CurrentLocale.LanguageCode + StringTable.ListSeparator() + NSLocale.CurrentLocale.CountryCode;
        public static string GetScreenSizes() => string.Join(StringTable.ListSeparator(), NSScreen.Screens.Select(v => v.Frame.Width.ToString() + StringTable.GetString567() + v.Frame.Height.ToString()));
        /// <summary>
        /// Lists only drives of type Fixed, each formatted with its name, total size and free space
        /// to two decimals.
        /// </summary>
        public static string GetFixedDrives() => string.Join(StringTable.ItemSeparator(), DriveInfo.GetDrives().Where(v => v.DriveType == DriveType.Fixed).Select(v => string.Format(StringTable.GetString568(), v.Name, FileWatch.FileSizeFormatter.ToFullByteWithSuffix(v.TotalSize, 2, StringTable.ValueSeparator()), FileWatch.FileSizeFormatter.ToFullByteWithSuffix(v.TotalFreeSpace, 2, StringTable.ValueSeparator()))));
        /// <summary>
        /// Uses local time on both sides, since Process.StartTime is reported in local time.
        /// </summary>
        public static TimeSpan GetProcessUptime() => DateTime.Now - Process.GetCurrentProcess().StartTime;
        public static string GetComputerName()
        {
            // Passes null store and encoding arguments, and reads the returned string handle
            // through NSString.FromHandle.
            var ret = NSString.FromHandle(SCDynamicStoreCopyComputerName(IntPtr.Zero, IntPtr.Zero));
            return ret;
        }

        /// <summary>
        /// Gives the full name followed by the short account name between open and close markers.
        /// </summary>
        public static string GetUserDisplayName() => NSString.FromHandle(NSFullUserName()) + StringTable.UserNameOpen() + NSString.FromHandle(NSUserName()) + StringTable.UserNameClose();

        public static string GetIoRegistryString(string p)
        {
            var retVal = string.Empty;
            // Port 0 requests the default main port, and the matching dictionary comes from
            // IOServiceMatching on the platform expert service name.
            var platExpert = IOServiceGetMatchingService(
                0,
                IOServiceMatching(StringTable.PlatformExpertServiceName())
            );

            // A zero service handle means no match, and the empty string is returned.
            if (platExpert != 0)
            {
                var key = new CoreFoundation.CFString(p);
                var valueAsCFString = IORegistryEntryCreateCFProperty(
                    platExpert,
                    key.Handle,
                    IntPtr.Zero, 0
                );
                // A missing property leaves the result empty; the service object is released
                // whether the property was found or not.
                if (valueAsCFString != IntPtr.Zero)
                {
                    retVal = NSString.FromHandle(valueAsCFString);
                }
                IOObjectRelease(platExpert);
            }
            return retVal;
        }
        public static string GetSerialNumber() => GetIoRegistryString(StringTable.SerialNumberKey());
        public static string GetHardwareUuid() => GetIoRegistryString(StringTable.PlatformUuidKey());


        public static string GetSysctlString(string s)
        {
            long len = 0;
            byte[] output;

            // get the length of the string first
            int
                left;
                // The first call passes no buffer, so sysctl writes only the needed size into len;
                // a nonzero return skips straight to null.
                left = sysctlbyname(s, null, ref len, IntPtr.Zero, 0);
            if (left == 0)
            {
                // create the output buffer based on the length
                output = new byte[len];

                // and get the string
                left = sysctlbyname(s, output, ref len, IntPtr.Zero, 0);
                if (left == 0)
                {
                    // The buffer is decoded as UTF-8; a failure on either call returns null.
                    return System.Text.Encoding.UTF8.GetString(output);
                }
            }
            return null;
        }

        public static long GetSysctlNumber(string s)
        {
            long len = 0;
            byte[] output;

            // get the length of the value first
            int
                left;
            left = sysctlbyname(s, null, ref len, IntPtr.Zero, 0);
            if (left == 0)
            {
                // create the output buffer based on the length
                output = new byte[len];

                // and get the value
                left = sysctlbyname(s, output, ref len, IntPtr.Zero, 0);
                if (left == 0)
                {
                    // Chooses the width from the size the kernel reported: 4 bytes are read as
                    // unsigned 32-bit and any other size as 64-bit, such as an 8-byte count. A
                    // failed call returns 0.
                    if (output.Length == 4)
                    {
                        return BitConverter.ToUInt32(output, 0);
                    }
                    else
                    {
                        return (long)BitConverter.ToUInt64(output, 0);
                    }
                }
            }
            return 0;
        }
        public static IntPtr ReadSysctlBytes(string s)
        {
            // Allocates an IntPtr-sized unmanaged slot for the length, and the buffer size is read
            // from its first 32 bits.
            var lenPtr = Marshal.AllocHGlobal(IntPtr.Size);
            var t = sysctlbyname(s, IntPtr.Zero, lenPtr, IntPtr.Zero, 0);
            var sizeOfFirstPart = Marshal.ReadInt32(lenPtr);
            // The data buffer is unmanaged memory from AllocHGlobal and is handed to the caller as
            // a raw pointer.
            var ptr = Marshal.AllocHGlobal(sizeOfFirstPart);
            t = sysctlbyname(s, ptr, lenPtr, IntPtr.Zero, 0);
            return ptr;
        }
        public static string GetSysctlText(string s)
        {
            var t = ReadSysctlBytes(s);
            // Reads the buffer as a NUL-terminated ANSI string.
            return Marshal.PtrToStringAnsi(t);
        }
        public static string GetKernelRelease()
        {
            return GetSysctlText(StringTable.KernelReleaseKey());
        }
        public static string GetCpuInfo()
        {
            // Fills a three-slot format with one text sysctl value and two numeric ones.
            return string.Format(StringTable.CpuInfoFormat(),
                GetSysctlText(StringTable.CpuInfoTextKey()),
                GetSysctlNumber(StringTable.CpuInfoFirstNumberKey()),
                GetSysctlNumber(StringTable.CpuInfoSecondNumberKey()));
        }
        public static string GetCpuModel()
        {
            return GetSysctlText(StringTable.CpuModelKey());
        }
        public static string GetHostSummary()
        {
            // Joins the CPU model and the computer name with the item separator.
            return GetCpuModel() + StringTable.ItemSeparator() + GetComputerName();
        }
        public static string GetBoardId()
        {
            return GetSysctlText(StringTable.BoardIdKey());
        }
        public static string GetArchitecture()
        {
            return GetSysctlText(StringTable.ArchitectureKey());
        }

        public static string GetHardwareModel()
        {
            return GetSysctlText(StringTable.HardwareModelKey());
        }

        public static string GetCpuBrand()
        {
            return GetSysctlText(StringTable.CpuBrandKey());
        }

        public static string GetManagedMemory()
        {
            // Passing false means the GC is not forced to collect before measuring.
            return FileWatch.FileSizeFormatter.ToFullByteWithSuffix(GC.GetTotalMemory(false), 2, StringTable.ValueSeparator());
        }

        public static string GetPrivateMemory()
        {
            return FileWatch.FileSizeFormatter.ToFullByteWithSuffix(Process.GetCurrentProcess().PrivateMemorySize64, 2, StringTable.ValueSeparator());
        }

        public static long GetPhysicalMemoryBytes()
        {
            return GetSysctlNumber(StringTable.PhysicalMemoryKey());
        }
        public static long GetFreeMemoryBytes()
        {
            return GetSysctlNumber(StringTable.FreeMemoryKey());
        }
        public static long GetTotalMemoryBytes()
        {
            // Multiplies page count by page size: 2,000,000 pages of 4,096 bytes give
            // 8,192,000,000 bytes. A failed read of either value returns 0, which makes the
            // product 0.
            return GetSysctlNumber(StringTable.PageCountKey()) * GetSysctlNumber(StringTable.PageSizeKey());
        }

        public static string GetPhysicalMemory()
        {
            return FileWatch.FileSizeFormatter.ToFullByteWithSuffix(GetPhysicalMemoryBytes(), 2, StringTable.ValueSeparator());
        }
        public static string GetFreeMemory()
        {
            return FileWatch.FileSizeFormatter.ToFullByteWithSuffix(GetFreeMemoryBytes(), 2, StringTable.ValueSeparator());
        }
        public static string GetTotalMemory()
        {
            return FileWatch.FileSizeFormatter.ToFullByteWithSuffix(GetTotalMemoryBytes(), 2, StringTable.ValueSeparator());
        }
        public static string GetMemoryUsedPercent()
        {
            // Divides total by physical memory bytes and subtracts that percentage from 100: 4 GiB
            // over 16 GiB gives 100 - 25 = 75, shown to two decimals with an invariant decimal
            // point and a percent suffix. A zero physical size yields an infinite or NaN double
            // rather than an exception.
            return Math.Round(100 - (((double)GetTotalMemoryBytes() / (double)GetPhysicalMemoryBytes()) * 100), 2).ToString(System.Globalization.CultureInfo.InvariantCulture) + StringTable.PercentSuffix();
        }
        public static string GetStopwatchInfo()
        {
            // Reports whether Stopwatch uses a high-resolution timer, together with its ticks per
            // second.
            return string.Format(StringTable.StopwatchFormat(), Stopwatch.IsHighResolution, Stopwatch.Frequency);
        }
        public static string GetClrVersion()
        {
            return Environment.Version.ToString();
        }
        public static string GetTimeZoneInfo()
        {
            // Gives the offset in minutes at the current moment, such as -300 for five hours
            // behind UTC, paired with the standard-time name even while daylight time applies.
            var timeZone = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
            var timeZoneName = TimeZoneInfo.Local.StandardName;
            return string.Format(StringTable.TimeZoneFormat(), timeZone, timeZoneName);
        }

        /// <summary>
        /// Sequential layout read straight from the raw sysctl buffer; only the first long, the
        /// boot time in Unix epoch seconds, is used.
        /// </summary>
        private struct BootTimeInfo
        {
            public long BootEpochSeconds;
            public long Reserved;
        }

        public static TimeSpan GetSystemUptime()
        {
            var ptr = ReadSysctlBytes(StringTable.BootTimeKey());
            var obj = Marshal.PtrToStructure<BootTimeInfo>(ptr);
            // Takes the current Unix time in seconds, subtracts the boot seconds and rounds to
            // whole seconds: 1,000,000 now and 900,000 at boot give 100,000 seconds, about 1 day
            // 3:46:40.
            var diff = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var secondsSinceEpoch = diff.TotalSeconds;
            var secondsSinceBoot = Math.Round(secondsSinceEpoch - obj.BootEpochSeconds);
            return TimeSpan.FromSeconds(secondsSinceBoot);
        }

    }
}
