/*
 * Groups macOS helpers that share no state. A dark-mode flag is cached and refreshed by a
 * distributed notification. An updater writes an update archive to disk, extracts it with an
 * external process, swaps it in for the running bundle and then terminates the app. An HTTP client
 * factory lets the system trust evaluation decide server acceptance. Network-interface queries
 * each launch their own blocking process, parse its colon-separated or JSON output, and read Wi-Fi
 * signal data.
 */
using System.Linq;

namespace AlertLog.Views
{
    public static class AppearanceMonitor
    {
        /// <summary>
        /// Null until the first IsDarkMode call; after that it holds the last value read, which the
        /// notification observer registered on that first call keeps updated.
        /// </summary>
        private static bool? isDarkModeCache;

        private static bool ReadIsDarkMode()
        {
            // Dark mode is reported only when the stored style string equals the table string
            // exactly, using ordinal, case-sensitive equality.
            string style = Foundation.NSUserDefaults.StandardUserDefaults.StringForKey(App.Platform.StringTable.GetString472());
            return style == App.Platform.StringTable.GetString87();
        }

        public static bool IsDarkMode()
        {
            // The observer is registered only while the cache is empty, and the cache is filled
            // right after, so repeated calls do not add more observers.
            if (!isDarkModeCache.HasValue)
            {
                ((Foundation.NSNotificationCenter)Foundation.NSDistributedNotificationCenter.GetDefaultCenter()).AddObserver(
                    (Foundation.NSString)App.Platform.StringTable.GetString473(),
                    notification => isDarkModeCache = ReadIsDarkMode());
                // The first read fills the cache so that Value below has something to return on
                // the first call; later changes arrive through the observer callback.
                isDarkModeCache = ReadIsDarkMode();
            }
            return isDarkModeCache.Value;
        }

        public static c.ActivationState GetAppearanceState()
        {
            // Maps the cached flag onto the two-state enum: dark yields Active, anything else
            // yields Inactive.
            if (IsDarkMode())
            {
                return c.ActivationState.Active;
            }
            return c.ActivationState.Inactive;
        }
    }

    public class AppUpdateInstaller
    {
        private readonly AlertClient.CloudConnectHost clientProvider;
        /// <summary>
        /// Invoked on each install rather than read once, so the base folder may differ between
        /// updates.
        /// </summary>
        private readonly System.Func<string> getUpdateDirectory;
        private readonly NLog.Logger logger;

        public AppUpdateInstaller(AlertClient.CloudConnectHost clientProvider, System.Func<string> getUpdateDirectory)
        {
            this.clientProvider = clientProvider;
            this.getUpdateDirectory = getUpdateDirectory;
            logger = AppShell.AppHost.LogFactory.GetLogger(App.Platform.StringTable.GetString468());
        }

        private void ReportProgress(string message)
        {
            logger.Info(App.Platform.StringTable.GetString469() + message);
            // Each step is logged first and then forwarded only when both Hub and SentinelClient
            // are non-null; with no connection the message is only logged.
            clientProvider.Hub?.SentinelClient?.SendAutoUpdateProgress(message);
        }

        public void InstallUpdate(D.UpdateArchive archive)
        {
            try
            {
                // A fresh Guid in the folder name keeps repeated installs of the same version from
                // writing into one directory.
                System.Guid id = System.Guid.NewGuid();
                string extractDirectory = System.IO.Path.Combine(getUpdateDirectory(), string.Format(App.Platform.StringTable.GetString474(), archive.GetVersion(), id));
                // When GetVersion returns null, a fallback table string fills the file name, while
                // string.Format above renders the same null as an empty string in the folder name.
                string zipPath = System.IO.Path.Combine(extractDirectory, App.Platform.StringTable.GetString475() + (archive.GetVersion() ?? App.Platform.StringTable.GetString476()) + App.Platform.StringTable.GetString477());
                System.IO.Directory.CreateDirectory(extractDirectory);
                System.IO.File.WriteAllBytes(zipPath, archive.GetBytes());
                ReportProgress(App.Platform.StringTable.GetString478() + archive.GetVersion() + App.Platform.StringTable.GetString479() + zipPath + App.Platform.StringTable.GetString480());
                // A null result means the extraction process exited non-zero; that path reports
                // and returns without touching the bundle.
                System.IO.FileInfo extractedApp = ExtractArchive(zipPath, extractDirectory);
                if (extractedApp == null)
                {
                    ReportProgress(App.Platform.StringTable.GetString481());
                    return;
                }
                ReportProgress(App.Platform.StringTable.GetString482() + archive.GetVersion() + App.Platform.StringTable.GetString483() + extractDirectory + App.Platform.StringTable.GetString480());
                Foundation.NSUrl bundleUrl = Foundation.NSUrl.CreateFileUrl(Foundation.NSBundle.MainBundle.BundlePath, true, null);
                Foundation.NSUrl newAppUrl = Foundation.NSUrl.CreateFileUrl(extractedApp.FullName, true, null);
                Foundation.NSFileManager fileManager = Foundation.NSFileManager.DefaultManager;
                ReportProgress(App.Platform.StringTable.GetString484());
                Foundation.NSUrl resultingUrl;
                Foundation.NSError error;
                // Replace swaps the running bundle for the extracted app; success is judged only
                // by whether the error has a non-empty description, not by resultingUrl or the
                // return value.
                fileManager.Replace(bundleUrl, newAppUrl, null, Foundation.NSFileManagerItemReplacementOptions.None, out resultingUrl, out error);
                if (!string.IsNullOrEmpty(error?.Description))
                {
                    ReportProgress(App.Platform.StringTable.GetString485() + error.Description);
                    ReportProgress(App.Platform.StringTable.GetString486());
                }
                else
                {
                    ReportProgress(App.Platform.StringTable.GetString487());
                    ReportProgress(App.Platform.StringTable.GetString488());
                    // Reached only after a replace with no error description, so a failed replace
                    // leaves the app running on the old bundle.
                    AppUi.AppRelauncher.Terminate();
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are reported and then rethrown with their stack intact, so callers
                // still see the failure.
                ReportProgress(App.Platform.StringTable.GetString489() + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs an external tool with the zip path, a table argument and the target folder,
        /// blocking until it exits. On exit code 0 it returns a FileInfo for a fixed name inside
        /// the target without checking that the file exists.
        /// </summary>
        private System.IO.FileInfo ExtractArchive(string zipPath, string targetDirectory)
        {
            Foundation.NSTask task = new Foundation.NSTask();
            task.LaunchPath = App.Platform.StringTable.GetString490();
            task.Arguments = new string[] { zipPath, App.Platform.StringTable.GetString491(), targetDirectory };
            task.Launch();
            task.WaitUntilExit();
            if (task.TerminationStatus != 0)
            {
                return null;
            }
            return new System.IO.FileInfo(System.IO.Path.Combine(targetDirectory, App.Platform.StringTable.GetString492()));
        }
    }

    public class TrustAllHttpClientFactory : FileWatch.IHttpClientFactory
    {
        public System.Net.Http.HttpClient CreateHttpClient(string name)
        {
            Foundation.NSUrlSessionHandler handler = new Foundation.NSUrlSessionHandler();
            handler.TrustOverride = new Foundation.NSUrlSessionHandlerTrustOverrideCallback(AcceptAnyTrust);
            // Passing true makes the client dispose the handler when the client itself is
            // disposed.
            return new System.Net.Http.HttpClient(handler, true);
        }

        /// <summary>
        /// Accepts a server only when the system evaluation returns Unspecified or Proceed; every
        /// other result rejects it.
        /// </summary>
        internal static bool AcceptAnyTrust(Foundation.NSUrlSessionHandler handler, Security.SecTrust trust)
        {
            Security.SecTrustResult result = trust.Evaluate();
            return result == Security.SecTrustResult.Unspecified || result == Security.SecTrustResult.Proceed;
        }
    }

    public class MacNetworkInterfaceLogic : MagHubClient.NetworkInterfacePlatformSpecificLogic
    {
        private System.Collections.Generic.List<string> GetNetworkServiceNames()
        {
            // Standard output goes to the pipe, and the task is waited on before the pipe is read
            // to its end.
            Foundation.NSPipe pipe = new Foundation.NSPipe();
            Foundation.NSTask task = new Foundation.NSTask();
            task.LaunchPath = App.Platform.StringTable.GetString493();
            task.Arguments = new string[] { App.Platform.StringTable.GetString494() };
            task.StandardOutput = pipe;
            task.Launch();
            task.WaitUntilExit();
            string output = pipe.ReadHandle.ReadDataToEndOfFile().ToString(Foundation.NSStringEncoding.UTF8).ToString();
            // Splitting on both CR and LF with empty entries removed means CRLF endings give no
            // blank lines, and Skip(1) drops the first line. For example, output "header\nA\nB\n"
            // yields [A, B].
            return output.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries).Skip(1).ToList();
        }

        private System.Collections.Generic.Dictionary<string, string> GetServiceNameMap()
        {
            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
            // One external process is launched per service name, so the cost grows with the number
            // of services.
            foreach (string service in GetNetworkServiceNames())
            {
                Foundation.NSPipe pipe = new Foundation.NSPipe();
                Foundation.NSTask task = new Foundation.NSTask();
                task.LaunchPath = App.Platform.StringTable.GetString495();
                task.Arguments = new string[] { App.Platform.StringTable.GetString496(), App.Platform.StringTable.GetString497(), service };
                task.StandardOutput = pipe;
                task.Launch();
                task.WaitUntilExit();
                string output = pipe.ReadHandle.ReadDataToEndOfFile().ToString(Foundation.NSStringEncoding.UTF8).ToString();
                System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> pairs = output
                    .Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(new char[] { ':' }, 2, System.StringSplitOptions.RemoveEmptyEntries))
                    .Where(parts => parts.Length == 2)
                    .Select(parts => new System.Collections.Generic.KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim()));
                foreach (System.Collections.Generic.KeyValuePair<string, string> pair in pairs)
                {
                    // This string overload of StartsWith compares culture-sensitively, unlike the
                    // OrdinalIgnoreCase check in GetHardwarePortMap.
                    if (pair.Key.StartsWith(App.Platform.StringTable.GetString498()))
                    {
                        // The key is the lower-cased value. A later service with the same value
                        // overwrites an earlier one, and the stored label is the service name
                        // followed by the value between two table strings.
                        result[pair.Value.ToLowerInvariant()] = service + App.Platform.StringTable.GetString57() + pair.Value + App.Platform.StringTable.GetString15();
                    }
                }
            }
            return result;
        }

        private System.Collections.Generic.Dictionary<string, string> GetHardwarePortMap()
        {
            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
            // Any failure in launching or parsing is swallowed, and the entries gathered before it
            // are returned.
            try
            {
                Foundation.NSPipe pipe = new Foundation.NSPipe();
                Foundation.NSTask task = new Foundation.NSTask();
                task.LaunchPath = App.Platform.StringTable.GetString493();
                task.Arguments = new string[] { App.Platform.StringTable.GetString499() };
                task.StandardOutput = pipe;
                task.Launch();
                task.WaitUntilExit();
                string output = pipe.ReadHandle.ReadDataToEndOfFile().ToString(Foundation.NSStringEncoding.UTF8).ToString();
                System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> pairs = output
                    .Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(new char[] { ':' }, 2, System.StringSplitOptions.RemoveEmptyEntries))
                    .Where(parts => parts.Length == 2)
                    .Select(parts => new System.Collections.Generic.KeyValuePair<string, string>(parts[0].Trim(), parts[1].Trim()));
                // Holds the value of the preceding pair, so a matching entry is labelled by
                // whatever came just before it. For "A: X" followed by a matching "K: Y", the
                // result is result["y"] = "X" + table string + "Y" + table string; on the first
                // pair the label is empty.
                string previousValue = string.Empty;
                foreach (System.Collections.Generic.KeyValuePair<string, string> pair in pairs)
                {
                    if (pair.Key.Equals(App.Platform.StringTable.GetString500(), System.StringComparison.OrdinalIgnoreCase))
                    {
                        result[pair.Value.ToLowerInvariant()] = previousValue + App.Platform.StringTable.GetString57() + pair.Value + App.Platform.StringTable.GetString15();
                    }
                    previousValue = pair.Value;
                }
            }
            catch
            {
            }
            return result;
        }

        public System.Collections.Generic.Dictionary<string, string> GetRegisteredNameForInterface()
        {
            // Hardware-port entries take precedence. They are added first with Add, whose keys are
            // already unique in their source map, and service entries only fill keys still missing
            // via TryAdd.
            System.Collections.Generic.Dictionary<string, string> hardwarePorts = GetHardwarePortMap();
            System.Collections.Generic.Dictionary<string, string> services = GetServiceNameMap();
            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
            foreach (System.Collections.Generic.KeyValuePair<string, string> pair in hardwarePorts)
            {
                result.Add(pair.Key, pair.Value);
            }
            foreach (System.Collections.Generic.KeyValuePair<string, string> pair in services)
            {
                result.TryAdd(pair.Key, pair.Value);
            }
            return result;
        }

        public System.Collections.Generic.Dictionary<string, string> GetInterfaceTypeForInterfaceMap()
        {
            Foundation.NSPipe pipe = new Foundation.NSPipe();
            Foundation.NSTask task = new Foundation.NSTask();
            task.LaunchPath = App.Platform.StringTable.GetString501();
            task.Arguments = new string[] { App.Platform.StringTable.GetString502(), App.Platform.StringTable.GetString503() };
            task.StandardOutput = pipe;
            task.Launch();
            task.WaitUntilExit();
            string output = pipe.ReadHandle.ReadDataToEndOfFile().ToString(Foundation.NSStringEncoding.UTF8).ToString();
            // Parses the tool's whole output as a JSON object.
            Newtonsoft.Json.Linq.JObject root = Newtonsoft.Json.Linq.JObject.Parse(output);
            // Takes the first child of the root, then that child's first child, then that token's
            // first item.
            Newtonsoft.Json.Linq.JToken first = root.Children().FirstOrDefault().Children().FirstOrDefault().FirstOrDefault();
            Newtonsoft.Json.Linq.JToken items = first;
            if (items != null)
            {
                // Reads a named array property; if the property is absent, items becomes null and
                // an empty map is returned.
                items = items.Value<Newtonsoft.Json.Linq.JArray>(App.Platform.StringTable.GetString504());
            }
            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
            if (items == null)
            {
                return result;
            }
            foreach (Newtonsoft.Json.Linq.JToken item in items.Children())
            {
                string interfaceName = item.Value<string>(App.Platform.StringTable.GetString505());
                string interfaceType = item.Value<string>(App.Platform.StringTable.GetString506());
                // Entries without a name are skipped. For a duplicate name the first type seen is
                // kept, and a missing type is stored as null.
                if (!string.IsNullOrEmpty(interfaceName))
                {
                    result.TryAdd(interfaceName, interfaceType);
                }
            }
            return result;
        }

        public string GetIdForInterfaceUsedForTarget(string target)
        {
            System.Net.IPAddress address;
            // A literal IP address is used as given; any other text goes to DNS, and the first
            // returned address is used.
            if (!System.Net.IPAddress.TryParse(target, out address))
            {
                address = System.Net.Dns.GetHostAddresses(target).FirstOrDefault();
            }
            System.Net.NetworkInformation.NetworkInterface networkInterface = global::e.NetworkInterfaceLookup.GetInterfaceForAddress(address);
            return networkInterface.Id;
        }

        public System.Collections.Generic.List<MagHubClient.WirelessNetworkInterfaceSignalInformation> GetWirelessNetworkInterfaceSignalQuality()
        {
            CoreWlan.CWWiFiClient client = CoreWlan.CWWiFiClient.SharedWiFiClient;
            System.Collections.Generic.List<MagHubClient.WirelessNetworkInterfaceSignalInformation> result = new System.Collections.Generic.List<MagHubClient.WirelessNetworkInterfaceSignalInformation>();
            foreach (CoreWlan.CWInterface wifiInterface in client.Interfaces)
            {
                // Only interfaces that have a device attached and a non-empty SSID are reported,
                // with RSSI and noise cast to int.
                if (wifiInterface.DeviceAttached && !string.IsNullOrEmpty(wifiInterface.Ssid))
                {
                    result.Add(new MagHubClient.WirelessNetworkInterfaceSignalInformation(wifiInterface.Name, (int)wifiInterface.RssiValue, (int)wifiInterface.NoiseMeasurement));
                }
                // Each interface wrapper is disposed after it is read, whether or not it was added
                // to the result.
                wifiInterface.Dispose();
            }
            return result;
        }

        public System.Collections.Generic.List<string> InterfaceNamesInOrder()
        {
            // Returns the service names in the tool's output order, minus its first line.
            return GetNetworkServiceNames();
        }
    }

    /// <summary>
    /// Plain holder with public fields; the license check below reads only Archive.
    /// </summary>
    public class UpdatePackage
    {
        public Newtonsoft.Json.Linq.JObject Manifest;
        public string Name;
        public string Version;
        public System.IO.Compression.ZipArchive Archive;
    }

    public static class LicenseCheckExtensions
    {
        /// <summary>
        /// Professional always passes, Standard passes only when an archive is attached, and every
        /// other mode fails.
        /// </summary>
        public static bool IsLicenseValidFor(this UpdatePackage package, Seldevel.Licensing.LicenseStatusMode mode)
        {
            if (mode == Seldevel.Licensing.LicenseStatusMode.Professional)
            {
                return true;
            }
            if (mode == Seldevel.Licensing.LicenseStatusMode.Standard)
            {
                return package.Archive != null;
            }
            return false;
        }
    }
}
