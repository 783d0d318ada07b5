/*
 * Builds and wires the app's server side in StartAsync: the screen server, settings, licence
 * storage and service, the CloudConnectHost engine, the alert system and the host session. They
 * are created in a fixed order because each later piece takes earlier ones. Packet generators are
 * picked by licensed mode, and settings whose ping type names an unknown generator are rewritten
 * to the ICMP one. Alert actions and conditions are registered from resource manifests, and each
 * registered constructor injects the shared engine, alert system and licence service. The static
 * SelfHostedWebServer is started, stopped or restarted as settings or the licence change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using App.Platform;
using Foundation;
using MagHubShared.Data_Transfer_Objects;
using MetaUI;
using Mono.Unix.Native;
using NGraphics;
using Newtonsoft.Json.Linq;
using ScreenService;
using SelfHostedWebAPI;
using SelfHostedWebAPI.Services;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Alerts.Conditions;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.PacketGenerator.Apple;
using Seldevel.Settings;

namespace AppUi
{
    using Process = System.Diagnostics.Process;

    /// <summary>
    /// Holds the shared server objects; the public getters return null until StartAsync has
    /// assigned them.
    /// </summary>
    public class ServerHost
    {
        public AlertClient.CloudConnectHost GetPingServer()
        {
            return m_pingServer;
        }

        private void SetPingServer(AlertClient.CloudConnectHost value)
        {
            m_pingServer = value;
        }

        private AlertClient.CloudConnectHost m_pingServer;

        public SettingStorage GetSettingStorage()
        {
            return m_settingStorage;
        }

        private void SetSettingStorage(SettingStorage value)
        {
            m_settingStorage = value;
        }

        private SettingStorage m_settingStorage;

        public F.HostSession GetHostSession()
        {
            return m_hostSession;
        }

        private void SetHostSession(F.HostSession value)
        {
            m_hostSession = value;
        }

        private F.HostSession m_hostSession;

        public Ui.LicenseStorage GetStateStore()
        {
            return m_stateStore;
        }

        private void SetStateStore(Ui.LicenseStorage value)
        {
            m_stateStore = value;
        }

        private Ui.LicenseStorage m_stateStore;

        public Ui.LicenseManager GetConfigStore()
        {
            return m_configStore;
        }

        private void SetConfigStore(Ui.LicenseManager value)
        {
            m_configStore = value;
        }

        private Ui.LicenseManager m_configStore;

        public IcmpSockets.LicenseService GetLicenseService()
        {
            return m_licenseService;
        }

        private void SetLicenseService(IcmpSockets.LicenseService value)
        {
            m_licenseService = value;
        }

        private IcmpSockets.LicenseService m_licenseService;

        public AlertSystem GetAlertSystem()
        {
            return m_alertSystem;
        }

        private void SetAlertSystem(AlertSystem value)
        {
            m_alertSystem = value;
        }

        private AlertSystem m_alertSystem;

        public ScreenServer GetScreenServer()
        {
            return m_screenServer;
        }

        private void SetScreenServer(ScreenServer value)
        {
            m_screenServer = value;
        }

        private ScreenServer m_screenServer;
        private List<PacketGenInfo> m_packetGens;
        /// <summary>
        /// ID of the built-in ICMP generator. Newly created configurations get it as their ping
        /// type, and patchBadPacketGenTypes uses it as the fallback.
        /// </summary>
        private const string CoreFPackGenGuid = "CoreFoundationPacketGen";
        private string m_webServerPassword;
        /// <summary>
        /// Assigned in startSelfHostedWebServer and invoked there only when the web server should
        /// run.
        /// </summary>
        private Action m_startWebServer;
        private AlertLog.Views.AppUpdateInstaller m_updateInstaller;

        /// <summary>
        /// Starts the engine and what it serves: settings, licence service, engine, alert system, screen server and the host
        /// session, over the remoting server (the service) or in this process (transport null); then the cloud clients and,
        /// when the settings or the licence ask for it, the web server.
        /// </summary>
        public Task StartAsync(Remoting.IServerTransport transport)
        {
            string dataDirectory = AppShell.AppHost.AppDataDirectory;
            m_screenServer = new ScreenServer(new App.Metrics.ResourceLoader(), transport);
            // The resource callback ignores its throwIfNotFound flag and always asks the screen
            // server, so SettingStorage must be built after m_screenServer.
            m_settingStorage = new SettingStorage(dataDirectory, (path, throwIfNotFound) => m_screenServer.GetStringResource(path));
            // getLicense reads m_licenseService, which is only assigned on the next line, so it
            // can be used only after that line has run.
            m_stateStore = new Ui.LicenseStorage(getLicense);
            m_licenseService = new IcmpSockets.LicenseService(m_stateStore, transport);
            ILicense license = m_licenseService.GetCurrent();
            // This handler is attached before EnsureDefaultSettingsCreated so that any default
            // configuration created there already gets the ICMP ping type.
            m_settingStorage.ServerConfigurationCreated += configuration => configuration.Engine.PingTypeID = CoreFPackGenGuid;
            m_settingStorage.EnsureDefaultSettingsCreated(license.EffectiveMode);
            // m_packetGens must be filled here, before it is handed to HubConfiguration and before
            // patchBadPacketGenTypes checks the saved configurations against it.
            getPackGensFromLicensedMode(license.EffectiveMode);
            DeviceDiscovery.HubConfiguration.PacketGenInfoList = m_packetGens;
            patchBadPacketGenTypes(m_settingStorage.GetServerSettings());
            m_pingServer = new AlertClient.CloudConnectHost(transport, m_settingStorage, DataAccess.Connections.Open(dataDirectory, ex => FileWatch.Logger.Log(ex.ToString())), dataDirectory);
            m_pingServer.LicenseProvider = getLicense;
            // the settings pages read the engine (its packet generators) and the licence service
            m_screenServer.ScriptAddins["pingServer"] = m_pingServer;
            m_screenServer.ScriptAddins["licenseService"] = m_licenseService;
            m_alertSystem = new AlertSystem(transport, m_pingServer, dataDirectory);
            // The email settings are read once here; later changes reach the alert system only if
            // something assigns them again.
            m_alertSystem.EmailSettings = m_settingStorage.GetServerSettings().EmailSettings;
            // Actions and conditions are registered before Start so that the alert system knows
            // every type when it begins.
            configureAlertsFromLicensedMode(license.EffectiveMode);
            m_alertSystem.Start();
            m_hostSession = new F.HostSession(transport);
            // The current licence is applied once by hand, then again on each LicenseApplied
            // event. m_pingServer is already set here, so the branches that pause collectors or
            // restart the web server can run.
            configureLicenseService(license);
            m_licenseService.LicenseApplied += configureLicenseService;
            m_pingServer.SettingsChangedEvent += runServerWebEnable;
            m_updateInstaller = new AlertLog.Views.AppUpdateInstaller(m_pingServer, m_settingStorage.GetDownloadFolder);
            m_pingServer.VersionUpdateEvent += update => m_updateInstaller.InstallUpdate(new D.UpdateArchive(update.Version, update.FileBytes));
            m_pingServer.InitSentinelCollectors();
            startSelfHostedWebServer();
            // All the work above is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }

        private async Task waitForServerAndOpen(string url, TimeSpan timeout)
        {
            // Polls the URL every 50 ms until a GET returns a success status, then opens it with
            // Process.Start. Connection errors and non-success codes are caught and the loop tries
            // again. The timeout is checked at the top of each pass; with the 5 minutes from
            // getServerPage it gives up roughly 6000 polls later.
            var start = DateTime.UtcNow;

            using (var client = new HttpClient())
            {
                while (true)
                {
                    try
                    {
                        if (start + timeout < DateTime.UtcNow)
                        {
                            break;
                        }

                        await Task.Delay(TimeSpan.FromMilliseconds(50));

                        var response = await client.GetAsync(url);
                        response.EnsureSuccessStatusCode();

                        Process.Start(url);
                        break;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void patchBadPacketGenTypes(ServerSettings settings)
        {
            bool dirty = false;

            // A null Configurations list is treated as empty, so nothing changes and nothing is
            // saved.
            var cfgs = settings.Configurations ?? new List<ServerConfiguration>();
            foreach (var algo in cfgs)
            {
                if (algo.Engine == null) continue;

                // IDs are compared without regard to case, so "unixudppacketgen" still matches the
                // UDP generator. In Free mode no package generators are listed, so configurations
                // naming one are switched to ICMP here.
                var pingTypeExists = m_packetGens.Any(i => algo.Engine.PingTypeID.Equals(i.ID, StringComparison.OrdinalIgnoreCase));

                if (pingTypeExists) continue;

                algo.Engine.PingTypeID = CoreFPackGenGuid;

                dirty = true;
            }

            // The settings are saved only if at least one configuration was rewritten.
            if (dirty)
            {
                m_settingStorage.SaveServerSettings(settings);
            }
        }

        private string GetWebServerPassword()
        {
            return m_webServerPassword;
        }

        private void SetWebServerPassword(string value)
        {
            m_webServerPassword = value;
        }

        private void startSelfHostedWebServer()
        {
            m_startWebServer = launchWebServer;

            if (m_licenseService.GetCurrent().IsSidekickMode() || m_settingStorage.GetServerSettings().WebServerSettings.ServerEnabled)
            {
                m_startWebServer();
            }
        }

        /// <summary>
        /// Runs on every settings change. Trace of the cases: running with no restart needed and
        /// still enabled gets only UpdateSettings. Running with no restart needed but now disabled
        /// gets UpdateSettings, then Stop. Running with a restart needed gets Stop, then a start if
        /// still enabled. Stopped but enabled gets a start.
        /// </summary>
        private void runServerWebEnable(ISettingsChangedEventArgs args)
        {
            var wSettings = m_settingStorage.GetServerSettings().WebServerSettings;

            var currentServerRequiresRestart = SelfHostedWebServer.RestartIsNeeded(wSettings);

            if (!currentServerRequiresRestart && SelfHostedWebServer.IsRunning)
            {
                SelfHostedWebServer.UpdateSettings(wSettings);
            }

            // A running state that no longer matches ServerEnabled, or a required restart, stops
            // the server. The check below can then start it again with the new settings.
            if (SelfHostedWebServer.IsRunning != wSettings.ServerEnabled ||
                currentServerRequiresRestart)
            {
                SelfHostedWebServer.Stop();
            }

            // This runs after any stop above, so IsRunning is read afresh and a restart is a stop
            // followed by this start.
            if (!SelfHostedWebServer.IsRunning && wSettings.ServerEnabled)
            {
                startSelfHostedWebServer();
            }
        }

        // Conditionally add PackGens for Licensed users
        private void getPackGensFromLicensedMode(LicenseStatusMode licMode)
        {
            // The list is rebuilt from scratch on each call, so generators from an earlier mode do
            // not carry over.
            m_packetGens = new List<PacketGenInfo>();

            // Settings metadata comes from SettingStorage for the generator's ID with the
            // serialized settings filled in. It is null when no settings object is given.
            Func<PacketGenInfo, IPacketGeneratorSettings, IMetaStuff> metaFactory = (info, settings) =>
            {
                if (settings != null)
                {
                    var meta = m_settingStorage.GetMetaStuff(info.ID);
                    meta.Settings = new MetaSettings(settings).Serialize(false);
                    return meta;
                }

                return null;
            };

            // The ICMP generator is always listed and needs only the Free mode.
            m_packetGens.Add(new PacketGenInfo
            {
                ID = CoreFPackGenGuid,
                Name = "ICMP",
                GenericPacketType = GenericPacketType.ICMP,
                RequiredLicenseMode = LicenseStatusMode.Free,
                CreateGenerator = info => new IcmpSockets.PacketEngine(),
                CreateSettings = info => new IcmpSockets.PacketEngineSettings(),
                SettingMetaFactory = (info, settings) => metaFactory(info, settings)
            });

            // The UDP generator is always listed and marked as needing Standard mode. Whether that
            // requirement is enforced is left to the code that reads RequiredLicenseMode.
            m_packetGens.Add(new PacketGenInfo
            {
                ID = "UnixUdpPacketGen",
                Name = "UDP",
                GenericPacketType = GenericPacketType.UDP,
                RequiredLicenseMode = LicenseStatusMode.Standard,
                CreateGenerator = info => new e.UnixUdpPacketGen(),
                CreateSettings = info => new UnixUdpPacketGenSettings(),
                SettingMetaFactory = (info, settings) => metaFactory(info, settings)
            });

            // The read-only generator is listed only when debug logging is on and a source path is
            // set. Its metadata is fixed rather than read from settings.
            if (c.DebugLogging.IsEnabled() && !String.IsNullOrEmpty(E.ReadOnlyPacketGen.GetSourcePath()))
            {
                m_packetGens.Add(new PacketGenInfo
                {
                    ID = StringTable.GetString386(),
                    Name = "Read Only",
                    CreateGenerator = info => new E.ReadOnlyPacketGen(),
                    CreateSettings = info => new E.ReadOnlyPacketGenSettings(),
                    SettingMetaFactory = (info, settings) => new MetaStuff { Traits = StringTable.GetDefaultTraits(), Template = "{}", Settings = "{}" }
                });
            }

            // Package generators are added for every mode other than Free, and the loader gets the
            // mode to choose among them.
            if (licMode != LicenseStatusMode.Free)
            {
                m_packetGens.AddRange(AlertLog.Views.PackageLoader.EnumeratePacketInfos(licMode));
            }
        }

        private void configureAlertsFromLicensedMode(LicenseStatusMode licenseMode)
        {
            // When no log file is set, LogToFile gets a default file in the app's log directory,
            // built from its DefaultLogFileName.
            RegisterAlertAction<LogToFile>(StringTable.GetString388(), obj =>
            {
                if (String.IsNullOrEmpty(obj.LogFile))
                    obj.LogFile = Path.Combine(AppShell.AppHost.LogDirectory,
                        StringTable.CachedString822() + obj.DefaultLogFileName + StringTable.CachedString823());
            });

            // Sound playback is handed to AlertSound.Play for each new PlaySound action.
            RegisterAlertAction<PlaySound>(StringTable.GetString389(),
                obj => obj.HandleSoundCallback = AlertSound.Play);

            RegisterAlertAction<WebRestCall>(StringTable.GetString390());

            // ModifySummary, RouteAdjustment and MOSCondition are registered only for the
            // Professional mode. Standard and Free get the rest.
            if (licenseMode == LicenseStatusMode.Professional)
            {
                RegisterAlertAction<ModifySummary>(StringTable.GetString391());
            }

            RegisterAlertAction<SendEmail>(StringTable.GetString392(), obj =>
            {
                // Each email action renders images on an Apple canvas of the requested size, with
                // scale 1.
                obj.CreatePlatformCanvas = size =>
                {
                    var graphicsPlatfrom = new ApplePlatform();
                    var canvas = graphicsPlatfrom.CreateImageCanvas(size, 1, true);
                    return canvas;
                };

                // The export platform info reports this machine's hardware UUID, the Mac platform
                // and an empty email address.
                obj.PP2ExportPlatformInfo = (out string machineId, out C.ProductPlatform platform, out string description, out string eMailAddress) =>
                {
                    machineId = Controls.SystemInfoReport.GetHardwareUuid();
                    platform = C.ProductPlatform.Mac;
                    description = "CoreFoundation Native";
                    eMailAddress = string.Empty;
                };
            });

            RegisterAlertAction<SaveImage>(StringTable.GetString393(), obj =>
            {
                obj.CreatePlatformCanvas = size =>
                {
                    var graphicsPlatfrom = new ApplePlatform();
                    var canvas = graphicsPlatfrom.CreateImageCanvas(size, 1, true);
                    return canvas;
                };

                obj.PP2ExportPlatformInfo = (out string machineId, out C.ProductPlatform platform, out string description, out string eMailAddress) =>
                {
                    machineId = Controls.SystemInfoReport.GetHardwareUuid();
                    platform = C.ProductPlatform.Mac;
                    description = "CoreFoundation Native";
                    eMailAddress = string.Empty;
                };
            });

            if (licenseMode == LicenseStatusMode.Professional)
            {
                RegisterAlertAction<RouteAdjustment>(StringTable.GetString394());
            }

            RegisterAlertAction<AddComment>(StringTable.GetString395());

            // When no PP2 path is set, saved PP2 files go to the app's log directory.
            RegisterAlertAction<SavePP2Action>(StringTable.GetString396(), obj =>
            {
                if (String.IsNullOrEmpty(obj.PP2Path))
                    obj.PP2Path = AppShell.AppHost.LogDirectory;
            });

            // Package-supplied actions are registered after the built-in ones and get the same
            // shared services.
            AlertLog.Views.PackageLoader.RegisterAlertActions(m_screenServer, m_pingServer, m_alertSystem, m_licenseService);

            // Conditions are cleared before they are registered, so each condition ID is added to
            // an empty collection. The actions collection is not cleared here.
            m_alertSystem.AlertConditions.Clear();
            RegisterAlertCondition<LatencyOverTimeCondition>(StringTable.GetString397());
            RegisterAlertCondition<LatencySampleCountCondition>(StringTable.GetString398());
            RegisterAlertCondition<RouteHasIPCondition>(StringTable.GetString399());
            RegisterAlertCondition<RouteChangedCondition>(StringTable.GetString400());
            RegisterAlertCondition<TimerCondition>(StringTable.GetString401());
            if (licenseMode == LicenseStatusMode.Professional)
                RegisterAlertCondition<MOSCondition>(StringTable.GetString402());
        }

        /// <summary>
        /// Registers one action type under the resource folder name, reading its manifest and
        /// resource file names from that folder.
        /// </summary>
        public void RegisterAlertAction<A>(string folderName, Action<A> preAlertCallback = null) where A : AlertAction, new()
        {
            try
            {
                var type = new AlertActionType();

                // A throwaway instance supplies the type's ID, name and cloud access flag. Later
                // instances come from Constructor.
                var a = new A();
                type.ID = a.TypeID;
                type.Name = a.TypeName;
                type.CloudAccessible = a.CloudAccessible;
                // Each instance the alert system creates gets the shared engine, alert system and
                // licence service as they are when it is built. The optional callback then fills
                // defaults such as file paths.
                type.Constructor = () =>
                {
                    var obj = new A
                    {
                        ActionType = type.ID,
                        PingServer = m_pingServer,
                        AlertSystem = m_alertSystem,
                        LicenseService = m_licenseService
                    };

                    preAlertCallback?.Invoke(obj);

                    return obj;
                };

                // The manifest is parsed as JSON. A missing resource or bad JSON ends up in the
                // catch below.
                var json =
                    JObject.Parse(m_screenServer.GetStringResource(StringTable.GetString403() + folderName + StringTable.GetString404()));

                type.Package = json;
                type.Path = folderName;
                // A manifest entry that is missing or empty gives an empty resource name, not a
                // folder path.
                type.EditorIncludeFilename = resourceNameFromFolderAndManifest(folderName, json.Value<string>(StringTable.GetString405()));
                type.MetaIncludeFilename = resourceNameFromFolderAndManifest(folderName, json.Value<string>(StringTable.GetString406()));
                type.ClientJSFilename = resourceNameFromFolderAndManifest(folderName, json.Value<string>(StringTable.GetString407()));

                m_alertSystem.AlertActions.Add(type.ID, type);
            }
            catch (Exception e)
            {
                // Any failure is rethrown with the folder name added and the original exception
                // kept as the inner one, so one bad action stops the whole registration in
                // StartAsync.
                throw new Exception(StringTable.GetString408() + folderName + StringTable.GetString409() + e.Message, e);
            }
        }

        private static string resourceNameFromFolderAndManifest(string folder, string filename)
        {
            // An empty or null file name gives an empty string rather than a path that ends in the
            // folder.
            if (String.IsNullOrEmpty(filename)) return String.Empty;
            return StringTable.GetString403() + folder + StringTable.GetString410() + filename;
        }

        /// <summary>
        /// Trace of the branches. An invalid non-Free licence with the engine present pauses all
        /// collectors, marks the trial expired and restarts the web server. Any other invalid
        /// licence only marks it expired. A valid licence after expiry clears the flag and restarts
        /// the server. A valid licence that was not expired changes nothing.
        /// </summary>
        private void configureLicenseService(ILicense license)
        {
            if (!license.IsValid() && license.EffectiveMode != LicenseStatusMode.Free && m_pingServer != null)
            {
                m_pingServer.PauseAllRunningCollectors();

                SelfHostedWebServer.TrialIsExpired = true;

                restartSelfHostedWebServer();
            }
            else if (!license.IsValid())
            {
                SelfHostedWebServer.TrialIsExpired = true;
            }
            else if (license.IsValid() && SelfHostedWebServer.TrialIsExpired && m_pingServer != null)
            {
                SelfHostedWebServer.TrialIsExpired = false;

                restartSelfHostedWebServer();
            }
        }

        /// <summary>
        /// Always stops a running server first, so pages pick up the changed TrialIsExpired flag.
        /// The server is started again only when the settings enable it.
        /// </summary>
        private void restartSelfHostedWebServer()
        {
            var serverSettings = m_settingStorage.GetServerSettings().WebServerSettings;

            if (SelfHostedWebServer.IsRunning)
            {
                SelfHostedWebServer.Stop();
            }

            if (!SelfHostedWebServer.IsRunning && serverSettings.ServerEnabled)
            {
                startSelfHostedWebServer();
            }
        }

        /// <summary>
        /// Works like RegisterAlertAction, but failures are not wrapped, so the raw parse or lookup
        /// exception escapes.
        /// </summary>
        public void RegisterAlertCondition<A>(string folderName) where A : AlertCondition, new()
        {
            var type = new AlertConditionType();

            var a = new A();
            type.ID = a.TypeID;
            type.Name = a.TypeName;
            type.Constructor = () => new A { ConditionType = type.ID };
            type.Path = folderName;
            // The manifest is read from the same folder layout as for actions.
            var json = JObject.Parse(m_screenServer.GetStringResource(StringTable.GetString403() + folderName + StringTable.GetString404()));

            type.Package = json;

            type.EditorIncludeFilename = resourceNameFromFolderAndManifest(folderName, json.Value<string>(StringTable.GetString405()));
            type.MetaIncludeFilename = resourceNameFromFolderAndManifest(folderName, json.Value<string>(StringTable.GetString406()));
            type.ClientJSFilename = resourceNameFromFolderAndManifest(folderName, json.Value<string>(StringTable.GetString407()));

            m_alertSystem.AlertConditions.Add(type.ID, type);
        }

        private void pathChangeFirstHandler(INextTraceStartedEventArgs evts)
        {
        }

        /// <summary>
        /// Builds a diagnostic report, writes it to errorLog.xml in the temp folder and launches
        /// the reporter with that file. The current process is then killed whether or not the
        /// launch worked.
        /// </summary>
        private void reportAndExit(D.DiagnosticInfo info)
        {
            try
            {
                var dbPath = AppShell.AppHost.AppDataDirectory;

                // A database folder set in the settings takes the place of the app data directory
                // for the report.
                var folder = m_settingStorage.GetServerSettings().DatabaseFolder;

                if (!String.IsNullOrEmpty(folder))
                    dbPath = folder;

                var items = AlertLog.Views.UpdateClient.BuildReport(info, dbPath);

                var reporterPath = StringTable.GetString411();

                var tempPath = Path.Combine(Path.GetTempPath(), "errorLog.xml");

                var content = new StringBuilder(items);

                content.AppendLine("Inserting SQLite db into EmailSettings, path relative to temporary folder. path: " + tempPath + " //ContinueAndAddLinebreaks");

                File.WriteAllText(tempPath, content.ToString());

                var file = Path.GetFileName(reporterPath);
                var dir = Path.GetDirectoryName(reporterPath);

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = file,
                    WorkingDirectory = dir,
                    Arguments = "\"" + tempPath.Replace("\"", "\\\"") + "\""
                };

                var process = new Process
                {
                    StartInfo = startInfo
                };

                process.Start();
            }
            catch (Exception e)
            {
                // A failure while building or launching is shown in a dialog, and the kill below
                // still runs.
                Ui.ExceptionReporter.Current.ShowExceptionDialog(e);
            }

            // The kill runs on a pool thread, so this method returns before the process ends.
            Task.Run(() =>
            {
                Process.GetCurrentProcess().Kill();
            });
        }

        private IClientInfo sentinelInfo()
        {
            var isRoot = false;

            // A parent process ID of 1 means the process was started by the system's init process,
            // launchd on macOS, and that is reported as running as a service.
            var ppid = Syscall.getppid();

            if (ppid == 1)
            {
                isRoot = true;
            }

            var tInfo = new SentinelInfo
            {
                LastMessageDateTime = DateTime.Now,
                ServiceRunning = isRoot,
                Platform = (int)c.UserProfile.GetRuntimePlatform().GetProductOS(),
                Version = c.UserProfile.GetAppInfo().GetVersion(),
                MachineID = c.UserProfile.GetRuntimePlatform().GetMachineId(),
                MachineName = c.UserProfile.GetRuntimePlatform().GetMachineName()
            };

            return tInfo;
        }

        private ILicense getLicense()
        {
            return m_licenseService.GetCurrent();
        }

        /// <summary>
        /// Applies the licence's checksum and effective mode through the licence service, which can
        /// in turn raise LicenseApplied.
        /// </summary>
        private void updateLicense(ILicense lic)
        {
            m_licenseService.ApplyLicense(lic.GetLicenseChecksum(), lic.EffectiveMode);
        }

        private void powerUp(c.PowerUpLink powerUpUrl)
        {
            // Does nothing when the licence service has not been created yet.
            m_licenseService?.HandlePowerUpUrl(new Uri(powerUpUrl.GetUrl()));
        }

        private LicenseStatusMode getLicenseStatus()
        {
            return m_licenseService.GetCurrent().EffectiveMode;
        }

        private int getStorageTime()
        {
            return m_settingStorage.GetServerSettings().FlexStoragePeriod;
        }

        private Task getServerPage()
        {
            return waitForServerAndOpen(string.Format("http://127.0.0.1:{0}", m_settingStorage.GetServerSettings().WebServerSettings.Port), TimeSpan.FromMinutes(5));
        }

        private LicenseStatusMode getLicenseStatusMode()
        {
            return m_licenseService.GetCurrent().EffectiveMode;
        }

        private object getSettings()
        {
            return m_settingStorage.GetServerSettings();
        }

        private object isMagnetoEnabled()
        {
            return m_pingServer.IsMagnetoEnabled();
        }

        private object isSentinelEnabled()
        {
            return m_pingServer.IsSentinelEnabled();
        }

        private IClientInfo getSentinelInfo()
        {
            return sentinelInfo();
        }

        private string getDownloadFolder()
        {
            return m_settingStorage.GetDownloadFolder();
        }

        /// <summary>
        /// Only starts the web server in Pro mode. Any other mode returns without doing anything.
        /// </summary>
        private async void launchWebServer()
        {
            try
            {
                if (m_licenseService.GetCurrent().IsProMode())
                {
                    // .Result blocks this thread until the connection is created.
                    var serverConnection = ServerConnection.Create(null, m_pingServer, m_licenseService,
                        m_alertSystem, m_screenServer).Result;

                    CanvasCreationDelegate canvasDelegate = size => Platforms.Current.CreateImageCanvas(size, 1, true);

                    // With a valid bundle, the executing assembly's last-write time limits
                    // startup. A file last written 200 days ago is past the 180-day limit, so the
                    // method returns without starting.
                    if (AlertLog.Views.VersionChecker.IsBundleValid())
                    {
                        var itFile = new FileInfo(Assembly.GetExecutingAssembly().Location);

                        var date = itFile.LastWriteTime;

                        var hundredEightyDaysLater = date + TimeSpan.FromDays(180);

                        if (DateTime.Now > hundredEightyDaysLater)
                        {
                            return;
                        }
                    }

                    // The configured password is copied into the field before the start.
                    SetWebServerPassword(m_settingStorage.GetServerSettings().WebServerSettings.Password);

                    // Start runs on a pool thread. The final flag is true when running as root or
                    // when the app delegate asks for ad hoc sessions to be closed.
                    await Task.Run(() => SelfHostedWebServer.Start(
                        serverConnection,
                        m_settingStorage,
                        canvasDelegate,
                        NSBundle.MainBundle.ResourcePath,
                        AppShell.AppHost.AppDataDirectory,
                        ex => Ui.ExceptionReporter.Current.ShowException(ex, true, null, null, null),
                        PrivilegeHelper.IsRunningAsRoot() || AppShell.AppDelegate.ShouldCloseAdHocSessions()));
                }
            }
            catch (Exception ex)
            {
                // Failures, including a failed connection creation, are shown in a dialog because
                // an async void method cannot pass them to a caller.
                Ui.ExceptionReporter.Current.ShowExceptionDialog(ex);
            }
        }
    }
}
