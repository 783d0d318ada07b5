/*
 * Turns installed update packages into packet generator entries, grid column registrations and
 * alert action types, filtering packages by kind and, for generators, package columns and alert
 * actions, by the current license mode. Those three paths share one lazily built package list and
 * read manifest values to find files under each package's directory or inside its archive. Alert
 * actions also add resource resolvers to the screen server, so later requests under a per-package
 * root are answered from disk or from the archive. A helper reads, and through privileged commands
 * writes, a setting that one scripted alert action can query. Exception-bundle extensions gather
 * diagnostics while swallowing their own failures.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using App.Platform;
using AppKit;
using AppShell;
using AppUi;
using Controls;
using Foundation;
using Menus;
using Security;
using Ui;

namespace AlertLog.Views
{
    public static partial class PackageLoader
    {
        private const string PublicKey = "-----BEGIN PUBLIC KEY-----\n" +
                                         "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAnVOY9CXFlzDNSy+EmWek\n" +
                                         "8AUzbo7/9WwIUn4nITX35X6AI2W5HJm5dzVaXOaP3oN8Dbei0zqwZOyqgmYxUdCV\n" +
                                         "V3pAZqPekodDMa+eQxo59zuDNDCAjp2xb8qwG5l0OWA8rU8GsVcED6H2SguXt+1E\n" +
                                         "QNwOxRLoszilgvjUze8Q8WxpVz1ihwYiv7dv/RoAqPkULkiayvZZxo5FLhsRmGWn\n" +
                                         "zmqbzzh8Lkg4B8jJf8uKhVxBNNNAQYJtJBV3uqHIWHUvybfl3tRpOTsHwMLIP/N4\n" +
                                         "bhU+ee+J9chS5sQqjJfv8mcJcDeoGdNm2i96M+C8FFq3CaZ13mIkpcn1cvip1U1V\n" +
                                         "eQIDAQAB\n" +
                                         "-----END PUBLIC KEY-----";

        /// <summary>
        /// Resolved once, during type initialization, so the lookup happens the first time any
        /// member of this class is touched.
        /// </summary>
        private static readonly string PackageDirectory = BundleFileProvider.FindPath(Path.Combine(StringTable.GetString516()), true);
        /// <summary>
        /// The package list is built on the first Value access and reused by every register and
        /// enumerate call. With the default Lazy mode the factory runs at most once even under
        /// concurrent access, and an exception it throws is cached and rethrown on later accesses.
        /// </summary>
        private static Lazy<IEnumerable<UpdatePackage>> Packages = new Lazy<IEnumerable<UpdatePackage>>(LoadPackages);

        /// <summary>
        /// Runs as an iterator, so nothing is filtered or built until the caller enumerates. Each
        /// yielded entry only holds factories; the engine script, settings, traits and template
        /// files are read when those factories are invoked, not here.
        /// </summary>
        public static IEnumerable<Seldevel.PacketGenerator.PacketGenInfo> EnumeratePacketInfos(Seldevel.Licensing.LicenseStatusMode i)
        {
            if (i == Seldevel.Licensing.LicenseStatusMode.Unknown)
                yield return null;
            // Keeps only packages whose Version equals the generator kind string; the same Version
            // field separates generators, column files and alert actions below.
            var javascriptParsers = Packages.Value.Where(i1 => i1.Version == StringTable.CachedString929());
            foreach (var config in javascriptParsers)
            {
                if (!LicenseCheckExtensions.IsLicenseValidFor(config, i))
                    continue;
                var metadata = config.Manifest;
                // Each created generator gets its own HttpClient that owns and disposes its
                // handler (the true argument). The engine script is reread from disk on every
                // GetEngineJavascriptCode call, so edits to the package file are seen by later
                // calls.
                var createGenerator = new Func<Seldevel.PacketGenerator.PacketGenInfo, Seldevel.PacketGenerator.JavascriptPacketGen>(i2 => new Seldevel
                                                                                                                                            .PacketGenerator
                                                                                                                                            .JavascriptPacketGen(i2)
                {
                        PlatformHttpClientFactory = () => new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler(), true),
                        GetEngineJavascriptCode = () =>
                    {
                        // The script path is the package directory joined with a file name taken
                        // from the entry's OtherParameters, which is the same manifest object
                        // yielded below.
                        var parserpath = Path.Combine(config.Name, i2.OtherParameters.Value<string>(StringTable.GetString515()));
                        return File.ReadAllText(parserpath, Encoding.UTF8);
                    }
                });
                // Settings JSON is deserialized to an ExpandoObject through the converter so
                // nested objects become dynamic members rather than JObjects.
                var createSettings = new Func<Seldevel.PacketGenerator.PacketGenInfo, Seldevel.PacketGenerator.JavascriptPacketGenSettings>(i2 =>
                {
                    var settingsJsonFilename = Path.Combine(config.Name, i2.OtherParameters.Value<string>(StringTable.CachedString927()));
                    var settingsJson = File.ReadAllText(settingsJsonFilename, Encoding.UTF8);
                    return new Seldevel.PacketGenerator.JavascriptPacketGenSettings
                    {
                            Settings = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(settingsJson, new Newtonsoft.Json.Converters.
                                ExpandoObjectConverter())
                    };
                });
                // Builds the metadata for the settings UI: traits and HTML template text come from
                // files named in the manifest, and the live generator settings are serialized into
                // it.
                var settingsMetaFactory = new DeviceDiscovery.PacketGeneratorFactory((i2, generatorSettings) =>
                {
                    var traitsPath = Path.Combine(config.Name, i2.OtherParameters.Value<string>(StringTable.CachedString928()));
                    var htmlTemplatePath = Path.Combine(config.Name, i2.OtherParameters.Value<string>(StringTable.GetString405()));
                    return new Seldevel.Settings.MetaStuff
                    {
                            Traits = File.ReadAllText(traitsPath, Encoding.UTF8),
                            Template = File.ReadAllText(htmlTemplatePath, Encoding.UTF8),
                            Settings = new MetaUI.MetaSettings(generatorSettings).Serialize(false)
                    };
                });
                // ID and Name come from the manifest; the lambdas wrap the local factories, and
                // because foreach gives each iteration its own variable, every entry captures its
                // own package.
                yield return new Seldevel.PacketGenerator.PacketGenInfo
                {
                        ID = metadata.Value<string>(StringTable.GetString511()),
                        Name = metadata.Value<string>(StringTable.GetString508()),
                        CreateGenerator = new Func<Seldevel
                                                    .PacketGenerator
                                                    .PacketGenInfo,
                                Seldevel.PacketGenerator.IPacketGenerator>(i1 => createGenerator(i1)),
                        CreateSettings = new Func<Seldevel.PacketGenerator.PacketGenInfo, Seldevel.PacketGenerator.IPacketGeneratorSettings>(i1 => createSettings(i1)),
                        SettingMetaFactory = settingsMetaFactory,
                        OtherParameters = metadata
                };
            }
        }
        /// <summary>
        /// Registers column types from package files: a package is skipped unless its license check
        /// passes and its bundle file exists.
        /// </summary>
        public static void RegisterPackageFiles(Seldevel.Licensing.LicenseStatusMode i)
        {
            var availableCustomColumns = Packages.Value.Where(i1 => i1.Version == StringTable.CachedString930());
            foreach (var col1 in availableCustomColumns)
            {
                if (!LicenseCheckExtensions.IsLicenseValidFor(col1, i))
                    continue;
                var metadata = col1.Manifest;
                var path = col1.Name;
                // A package with no Name falls back to the value from StringTable.M().
                // Path.Combine throws if the manifest lacks the storage file name, which stops the
                // whole loop.
                var customcolstorage = Path.Combine(path ?? StringTable.M(), metadata.Value<string>(StringTable.GetString507()));
                if (!File.Exists(customcolstorage))
                    continue;
                var customcolbundle = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(customcolstorage));
                // The script file name is the manifest's name value plus a fixed suffix, looked up
                // in the same directory as the bundle file.
                var customcolscripttext = Path.Combine(path ?? StringTable.M(), metadata.Value<string>(StringTable.GetString508()) + StringTable.GetString509());
                var customcolscript = File.ReadAllText(customcolscripttext);
                // The script text is stored into the parsed bundle under a fixed key before the
                // bundle is handed on, so the registered object carries both.
                customcolbundle[StringTable.GetString510()] = customcolscript;
                var col2 = new global::E.Ep(customcolbundle);
                Seldevel.Model.GridVMFromGridType.Register(col2);
            }
        }
        /// <summary>
        /// Registers one column per stored custom column name; empty names are dropped before any
        /// object is built.
        /// </summary>
        public static void RegisterCustomColumns(Seldevel.Settings.SettingStorage i)
        {
            var xxs = i.GetCustomColumnNames();
            var ccds = xxs.Where(i1 => i1.Length > 0).Select(i2 => new global::e.eH(i2));
            foreach (var ccd in ccds)
            {
                Seldevel.Model.GridVMFromGridType.Register(ccd);
            }
        }
        /// <summary>
        /// Adds one alert action type per licensed alert package and registers how its resources,
        /// script and settings are loaded. The license mode is read once, at the start, and applies
        /// to every package in this pass.
        /// </summary>
        public static void RegisterAlertActions(ScreenService.ScreenServer i, global::AlertClient.CloudConnectHost i1, Seldevel.Alerts.AlertSystem i2, global::IcmpSockets.LicenseService i3)
        {
            var currentLicenseStatus = i3.GetCurrent().EffectiveMode;
            var availableAlertActions = Packages.Value.Where(i4 => i4.Version == StringTable.CachedString931());
            foreach (var col1 in availableAlertActions)
            {
                if (!LicenseCheckExtensions.IsLicenseValidFor(col1, currentLicenseStatus))
                    continue;
                var metadata = col1.Manifest;
                var actionType = new Seldevel.Alerts.AlertActionType();
                actionType.ID = metadata.Value<string>(StringTable.GetString511());
                actionType.Name = metadata.Value<string>(StringTable.GetString508());
                // An ID that is already registered is skipped, so the first package with a given
                // ID wins, and the dictionary Add at the end never meets a duplicate key.
                if (i2.AlertActions.ContainsKey(actionType.ID))
                    continue;
                // In Free mode only packages whose manifest marks them free are added; other modes
                // accept both.
                var alertIsFree = metadata.Value<bool>(StringTable.GetString512());
                if (currentLicenseStatus == Seldevel.Licensing.LicenseStatusMode.Free && !alertIsFree)
                    continue;
                // Every resource for this action is addressed as this root plus a relative name,
                // and the resolvers below recognize requests by this prefix.
                var resourceRootDirectory = StringTable.GetString513() + metadata.Value<string>(StringTable.GetString514()) + Path.DirectorySeparatorChar;
                // Packages without an archive are served from disk, and only in Professional mode;
                // in other modes no resolver is added for them here.
                if (col1.Archive == null)
                {
                    if (currentLicenseStatus == Seldevel.Licensing.LicenseStatusMode.Professional)
                        i.ResourceLoader.AddResolver((i5, i6) =>
                        {
                            // Resolvers are chained on the loader, and Handled lets an earlier
                            // resolver claim a request so later ones leave it alone.
                            if (i6.Handled)
                                return;
                            if (!i6.Path.StartsWith(resourceRootDirectory, StringComparison.Ordinal))
                                return;
                            // With a root of R/ and a request for R/img/a.png, the remainder is
                            // img/a.png, which is joined to the package directory. A blank
                            // remainder leaves the request unhandled.
                            var willever = i6.Path.Substring(resourceRootDirectory.Length);
                            if (!string.IsNullOrWhiteSpace(willever))
                            {
                                var candidatePath = Path.Combine(col1.Name, willever);
                                // Rejects remainders such as ../other/file that would resolve
                                // outside the package directory; the request then stays unhandled
                                // for other resolvers.
                                if (!IsWithinDirectory(col1.Name, candidatePath))
                                    return;
                                i6.Path = candidatePath;
                                i6.Data = File.ReadAllBytes(i6.Path);
                                i6.Handled = true;
                            }
                        });
                }
                else
                    i.ResourceLoader.AddResolver((i5, i6) =>
                    {
                        if (i6.Handled)
                            return;
                        if (!i6.Path.StartsWith(resourceRootDirectory, StringComparison.Ordinal))
                            return;
                        var willever = i6.Path.Substring(resourceRootDirectory.Length);
                        // Archive packages are read from the archive by relative name instead of
                        // from disk, with no directory containment check.
                        if (!string.IsNullOrWhiteSpace(willever) && col1.Archive != null)
                        {
                            var resource = global::D.DB.A(col1.Archive, willever);
                            i6.Data = resource;
                            i6.Handled = true;
                        }
                    });
                // The script text is fetched through the loader right away and cached in the
                // manifest, so every later action instance runs this stored text instead of
                // reloading it. When no resolver was added for this package, only resolvers
                // registered elsewhere can supply it.
                metadata[StringTable.GetString510()] = i.ResourceLoader.GetText(resourceRootDirectory + metadata.Value<string>(StringTable.GetString515()));
                // Called for each new action instance; each gets a fresh scripted action wired to
                // the ping server, alert system and license service passed to this method.
                actionType.Constructor = () =>
                {
                    var aa = new Seldevel.Alerts.Actions.ScriptedAlertAction();
                    aa.ActionType = actionType.ID;
                    aa.PingServer = i1;
                    aa.AlertSystem = i2;
                    aa.LicenseService = i3;
                    aa.Engine.SourceName = StringTable.CachedString932() + actionType.Name;
                    var alert = aa;
                    // Only the action type with this particular ID gets the launch-enabled check
                    // exposed to its script engine, and it is set before the script runs so the
                    // script can use it.
                    if (actionType.ID == StringTable.CachedString933())
                    {
                        alert.Engine.SetValue(StringTable.CachedString865(), (Func<bool>) StartupLaunchSettings.IsLaunchEnabled);
                    }
                    // The script runs before Settings is assigned, and the settings JSON is reread
                    // through the loader on every construction.
                    alert.Engine.Run(metadata.Value<string>(StringTable.GetString510()));
                    var settingsJson = i.ResourceLoader.GetText(resourceRootDirectory + metadata.Value<string>(StringTable.CachedString927()));
                    var conv = new Newtonsoft.Json.Converters.ExpandoObjectConverter();
                    var settings = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(settingsJson, conv);
                    alert.Settings = settings;
                    return alert;
                };
                actionType.Path = resourceRootDirectory;
                actionType.Package = metadata;
                // An empty or missing manifest value gives string.Empty rather than a bare root
                // path; this holds for all three include file names.
                actionType.EditorIncludeFilename = !string.IsNullOrEmpty(metadata.Value<string>(StringTable.GetString405())) ? (resourceRootDirectory + metadata.Value<string>(StringTable.GetString405())) : string.Empty;
                actionType.MetaIncludeFilename = !string.IsNullOrEmpty(metadata.Value<string>(StringTable.GetString406())) ? (resourceRootDirectory + metadata.Value<string>(StringTable.GetString406())) : string.Empty;
                actionType.ClientJSFilename = !string.IsNullOrEmpty(metadata.Value<string>(StringTable.GetString407())) ? (resourceRootDirectory + metadata.Value<string>(StringTable.GetString407())) : string.Empty;
                // Registration comes last, so a package that throws on an earlier step leaves no
                // half-built entry in the dictionary.
                i2.AlertActions.Add(actionType.ID, actionType);
            }
        }

        /// <summary>
        /// Tells whether a path resolves inside a directory after full normalization. Example: base
        /// /pkgs/a and candidate /pkgs/a/../b/x give root /pkgs/a/ and full path /pkgs/b/x, so the
        /// result is false.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string candidatePath)
        {
            // An empty or null base means the current working directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator keeps a sibling such as /pkgs/ab/x from passing as inside
            // /pkgs/a.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                root += Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(candidatePath);
            // The ordinal comparison is case-sensitive, so a path that differs only in letter case
            // counts as outside.
            return full.StartsWith(root, StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Reads and writes a single setting file under the local-domain Application Support directory;
    /// writing it needs elevated rights, gained through an authorization prompt.
    /// </summary>
    public static class StartupLaunchSettings
    {
        private const string SettingName = "launch_executable_alert_enabled";

        private static string GetSettingFilePath()
        {
            // Uses the first local-domain Application Support directory, with the tilde expanded,
            // joined with two fixed path segments.
            return Path.Combine(NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationSupportDirectory, NSSearchPathDomain.Local, true)[0],
                                StringTable.GetString517(), StringTable.GetString518());
        }

        /// <summary>
        /// Returns true without reading the file unless the process runs as root or ad hoc sessions
        /// are to be closed. In those cases it returns true only when the file exists and its
        /// trimmed, lowercased text equals the expected value.
        /// </summary>
        public static bool IsLaunchEnabled()
        {
            try
            {
                // Read errors inside this branch are swallowed and fall through to false; only
                // failures of the checks themselves reach the error dialog.
                if (PrivilegeHelper.IsRunningAsRoot() || AppDelegate.ShouldCloseAdHocSessions())
                {
                    try
                    {
                        if (File.Exists(GetSettingFilePath()))
                        {
                            using (var fsr = new FileStream(GetSettingFilePath(), FileMode.Open, FileAccess.Read))
                                using (var strr = new StreamReader(fsr, Encoding.UTF8))
                                {
                                    var txt = strr.ReadToEnd();
                                    return (txt.Trim().ToLowerInvariant() == StringTable.GetString519());
                                }
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception err)
            {
                ExceptionReporter.Current.ShowExceptionDialog(err);
            }
            return false;
        }

        /// <summary>
        /// Writes the flag through three privileged commands run with one authorization; a failure
        /// at any step stops the rest.
        /// </summary>
        public static void SetLaunchEnabled(bool c)
        {
            try
            {
                // May prompt the user for credentials up front because of the interaction and
                // pre-authorize flags.
                var authr = Authorization.Create(AuthorizationFlags.InteractionAllowed | AuthorizationFlags.PreAuthorize | AuthorizationFlags.ExtendRights);
                var of = Path.GetDirectoryName(GetSettingFilePath());
                // The first command gets the setting file's directory as its argument;
                // EnsureSuccess turns a cancelled or failed status into an exception.
                var f = new AuthorizationResult
                {
                        Status = (AuthorizationStatus) authr.ExecuteWithPrivileges(StringTable.db(), AuthorizationFlags.Defaults, new[] {StringTable.dC(), of})
                };
                EnsureSuccess(ref f);
                // The value is first written to an ordinary temp file, which the next privileged
                // command receives along with the setting path.
                var nwfile = Path.GetTempFileName();
                // bool.ToString gives True or False, so the file gets true or false in lowercase.
                var mdwdown = c.ToString(CultureInfo.InvariantCulture).ToLowerInvariant();
                File.WriteAllText(nwfile, mdwdown);
                f.Status = (AuthorizationStatus) authr.ExecuteWithPrivileges(StringTable.DX(), AuthorizationFlags.Defaults, new[] {StringTable.Dw(), nwfile, GetSettingFilePath()});
                EnsureSuccess(ref f);
                // The last command gets the fixed argument and the setting file path.
                f.Status = (AuthorizationStatus) authr.ExecuteWithPrivileges(StringTable.dc(), AuthorizationFlags.Defaults, new[] {StringTable.GetString520(), GetSettingFilePath()});
                EnsureSuccess(ref f);
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                ExceptionReporter.Current.ShowExceptionDialog(ex);
            }
        }

        private static string DefaultPath = BundleFileProvider.ResolveDefaultPath(StringTable.GetString379());

        /// <summary>
        /// A cancelled prompt becomes OperationCanceledException, which SetLaunchEnabled catches
        /// silently; any other non-success status becomes a general exception naming the status,
        /// shown in the error dialog.
        /// </summary>
        private static void EnsureSuccess(ref AuthorizationResult c)
        {
            if (c.Status == AuthorizationStatus.Canceled)
            {
                throw new OperationCanceledException();
            }
            if (c.Status != AuthorizationStatus.Success)
            {
                throw new Exception(StringTable.GetString521() + c.Status.ToString());
            }
        }

        private struct AuthorizationResult
        {
            public AuthorizationStatus Status;
        }
    }

    /// <summary>
    /// Fluent helpers that add diagnostics to an exception bundle; each returns the same bundle and
    /// swallows or records its own failures, so a chain of them runs to the end.
    /// </summary>
    public static class ExceptionBundleExtensions
    {
        public static Seldevel.ExceptionManagement.ExceptionBundle EnsureSystemState(this Seldevel.ExceptionManagement.ExceptionBundle bundle)
        {
            // Fills system state only when it is missing or empty, so state already gathered is
            // kept.
            if (bundle.SystemState == null || bundle.SystemState.Count == 0)
            {
                try
                {
                    bundle.SetSystemState(SystemInfoReport.CreateCollector());
                }
                catch (Exception)
                {
                }
            }
            return bundle;
        }

        public static Seldevel.ExceptionManagement.ExceptionBundle CaptureThreadStacks(this Seldevel.ExceptionManagement.ExceptionBundle bundle)
        {
            try
            {
                bundle.ThreadStackTraces = HC.a();
            }
            catch (Exception ex)
            {
                // When stack capture fails, a single entry keyed by a fixed name holds the
                // exception text instead, so ThreadStackTraces is never left unset.
                bundle.ThreadStackTraces = new Dictionary<string, string[]>
                {
                        {StringTable.GetString522(), new[] {ex.ToString()}}
                };
            }
            return bundle;
        }

        public static Seldevel.ExceptionManagement.ExceptionBundle CaptureScreenshot(this Seldevel.ExceptionManagement.ExceptionBundle bundle)
        {
            try
            {
                var window = AppDelegate.GetMainWindowController()?.Window;
                // With no main window controller or window, Screenshot is left as it was.
                if (window != null)
                {
                    bundle.Screenshot = window != null ? WindowCapture.CaptureWindowImage(window) : null;
                }
            }
            catch (Exception)
            {
            }
            return bundle;
        }

        public static Seldevel.ExceptionManagement.ExceptionBundle CaptureMasterFile(this Seldevel.ExceptionManagement.ExceptionBundle bundle)
        {
            try
            {
                // When no ping server is available the null-conditional yields null, which
                // replaces any master file copy already on the bundle.
                bundle.ZippedMasterFile = AppDelegate.PingServer()?.GetMasterDataFileCopy();
            }
            catch (Exception)
            {
            }
            return bundle;
        }
    }
}
