/*
 * Keeps client and server settings in memory, loaded at construction from two JSON files in one
 * directory and written back whole by SaveSettings. EnsureDefaultSettingsCreated should run once
 * the license mode is known. It puts the default server configuration first, and in free mode it
 * swaps in a reduced server settings object and makes SaveServerSettings merge only selected
 * fields into the file. The layout and meta methods read MetaUI resources through the injected
 * delegate. A third file holds MagHub client settings, cached behind its own lock.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Seldevel.Controller;

namespace Seldevel.Settings
{
    [Obfuscation(ApplyToMembers = true)]
    public class LayoutInfo
    {
        /// <summary>
        /// Serialized trait tree JSON, filled by GetClientLayout and GetServerLayout; neither of
        /// them sets Template.
        /// </summary>
        public string Traits;
        public string Template; // whole string
    }

    /// <summary>
    /// Thrown by UseMagHubConfigUrl when a parsable URL has a mode other than None or ClientConfig.
    /// </summary>
    [Obfuscation(ApplyToMembers = true)]
    public class CloudConnectConfigException : CloudConnectException
    {
        public CloudConnectConfigException(string message) : base(message)
        {
        }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class CloudConnectLicenseException : CloudConnectException
    {
        public CloudConnectLicenseException(string message) : base(message)
        {
        }
    }

    [Obfuscation(ApplyToMembers = true)]
    public class SettingStorage : ISettingStorage
    {
        /// <summary>
        /// Both fields are replaced wholesale by LoadFromDisk and are not null after construction,
        /// because LoadSettings falls back to a fresh instance.
        /// </summary>
        private ClientSettings _clientSettings;
        private ServerSettings _serverSettings;

        /// <summary>
        /// Raised with each configuration this class creates, before it is added to any list, so
        /// handlers can adjust it first.
        /// </summary>
        public event Action<ServerConfiguration> ServerConfigurationCreated;

        public const string CLIENT_SETTINGS_FILE = "client_settings.json";
        public const string SERVER_SETTINGS_FILE = "server_settings.json";

        public string SettingsFileClientPath { get { return Path.Combine(_settingsDirectory, CLIENT_SETTINGS_FILE); } }
        public string SettingsFileServerPath { get { return Path.Combine(_settingsDirectory, SERVER_SETTINGS_FILE); } }

        /// <summary>
        /// Read by SaveServerSettings. Until EnsureDefaultSettingsCreated is called with Free it
        /// reports Unknown, so saves overwrite the file completely; nothing here switches it back
        /// from Free.
        /// </summary>
        public Func<Licensing.LicenseStatusMode> GetLastEffectiveMode = () => Licensing.LicenseStatusMode.Unknown;

        private readonly string _settingsDirectory;
        private readonly ReadResourceFileDelegate GetResourceFile;

        /// <summary>
        /// Loaded lazily by GetMagHubClientSettings and replaced by SaveMagHubClientSettings; both
        /// hold _magHubSettingsSyncRoot while they touch it.
        /// </summary>
        private MagHubClientSettings _cachedMagHubSettings;
        private object _magHubSettingsSyncRoot = new object();

        public SettingStorage(string settingsDirectory, ReadResourceFileDelegate readResourceFile)
        {
            _settingsDirectory = settingsDirectory;
            GetResourceFile = readResourceFile;

            // Loading here makes the Get methods usable at once; a missing or unreadable file
            // leaves default settings in place.
            LoadFromDisk();
        }

        public void EnsureDefaultSettingsCreated(Licensing.LicenseStatusMode effectiveMode)
        {
            // A freshly generated ID cannot match any existing configuration, so the create branch
            // below always runs after it and saves the new ID.
            if (string.IsNullOrEmpty(_serverSettings.DefaultConfigID))
            {
                _serverSettings.DefaultConfigID = Guid.NewGuid().ToString();
            }

            var defaultConfig = _serverSettings.Configurations.FirstOrDefault(c => c.ID == _serverSettings.DefaultConfigID);
            if (defaultConfig != null)
            {
                // move default config to first pos
                if (_serverSettings.Configurations.IndexOf(defaultConfig) != 0)
                {
                    _serverSettings.Configurations.Remove(defaultConfig);
                    _serverSettings.Configurations.Insert(0, defaultConfig);
                    SaveServerSettings(_serverSettings);
                }
            }
            else
            {
                // The event fires before the insert, so handlers can fill in the configuration
                // before it is stored and saved.
                defaultConfig = new ServerConfiguration { Name = "Default Settings", ID = _serverSettings.DefaultConfigID };

                ServerConfigurationCreated?.Invoke(defaultConfig);

                _serverSettings.Configurations.Insert(0, defaultConfig);
                SaveServerSettings(_serverSettings);
            }

            // The reduced settings object below is not written to disk. The mode switch on the
            // next line makes later SaveServerSettings calls merge into the existing file instead
            // of overwriting it, while the earlier saves in this method still ran under the
            // previous mode.
            if (effectiveMode == Licensing.LicenseStatusMode.Free)
            {
                GetLastEffectiveMode = () => Licensing.LicenseStatusMode.Free;

                // we save a reinitialized settings instance to make sure there are no "premium settings" used
                var licensedSettings = _serverSettings;
                // Only these five properties carry over; every other server setting returns to its
                // constructor default, and so do the configurations.
                _serverSettings = new ServerSettings
                {
                    LastSquadGuid = licensedSettings.LastSquadGuid,
                    DefaultConfigID = licensedSettings.DefaultConfigID,
                    CloudServerSettings = licensedSettings.CloudServerSettings,
                    SentinelSquadGuid = licensedSettings.SentinelSquadGuid,
                    UpdateSettings = licensedSettings.UpdateSettings,
                };
                
                // The rebuilt default configuration keeps only Shared, ID and Name; all its other
                // values start from defaults.
                var newServerConfiguration = new ServerConfiguration
                {
                    Shared = defaultConfig.Shared,
                    ID = defaultConfig.ID,
                    Name = defaultConfig.Name
                };

                ServerConfigurationCreated?.Invoke(newServerConfiguration);

                _serverSettings.Configurations.Add(newServerConfiguration);
            }
        }

        /// <summary>
        /// The result is not added to the server settings; the caller has to add it and save.
        /// </summary>
        public ServerConfiguration CreateServerConfiguration()
        {
            var result = new ServerConfiguration {
                Name = "Default Settings",
                ID = Guid.NewGuid().ToString()
            };

            ServerConfigurationCreated?.Invoke(result);
            return result;
        }

        public ClientConfiguration GetDefaultClientConfiguration()
        {
            return _clientSettings.GetDefaultConfiguration();
        }

        public ClientConfiguration GetClientConfiguration(string configID)
        {
            return _clientSettings.GetConfiguration(configID);
        }

        /// <summary>
        /// The JSON tree is required. Script text is appended to tree.Javascripts only when the .js
        /// resource returned something non-empty.
        /// </summary>
        private MetaUI.TraitTree FetchReference(string reference)
        {
            var js = GetResourceFile($"_MetaUI/{reference}.js", false); // not alway set
            var json = GetResourceFile($"_MetaUI/{reference}.json", true); // should always be there
            var tree = MetaUI.ReferenceHelper.LoadTree(json);
            if (!String.IsNullOrEmpty(js))
            {
                tree.Javascripts.Add(js);
            }
            return tree;
        }

        /// <summary>
        /// Joins the raw text of both files with a separator line. Returns null if either file
        /// cannot be read, for example when it has not been saved yet.
        /// </summary>
        public string GetPersistedSettingsDump()
        {
            try
            {
                var client_settings = File.ReadAllText(SettingsFileClientPath);
                var server_settings = File.ReadAllText(SettingsFileServerPath);

                return client_settings + "\n\n----------------\n" + server_settings;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Discards any in-memory changes that were not saved.
        /// </summary>
        public void Reload()
        {
            LoadFromDisk();
        }

        /// <summary>
        /// Unlike server settings, client settings are always stored in memory and written in full,
        /// whatever the license mode.
        /// </summary>
        public void SaveClientSettings(ClientSettings settings)
        {
            _clientSettings = settings;
            SaveSettings(SettingsFileClientPath, settings);
        }

        public void SaveServerSettings(ServerSettings settings)
        {
            // only save settings if license mode is not FREE, because we dont want to change license dependet settings in free-mode
            if (GetLastEffectiveMode() != Licensing.LicenseStatusMode.Free)
            {
                _serverSettings = settings;
                SaveSettings(SettingsFileServerPath, settings);
            }
            else
            {
                // if license mode is free we only want to save first server config
                var settingsFile = LoadSettings<ServerSettings>(SettingsFileServerPath);
                // In free mode the in-memory settings stay as they are and the file is re-read.
                // Only the first configuration's Shared value and these four properties are merged
                // in. For example, a changed Name on Configurations[0] is not persisted, but a
                // changed Shared is. If either list is empty the file is rewritten unchanged, or
                // written with defaults if it did not exist.
                if (settingsFile.Configurations.Count > 0 && settings.Configurations.Count > 0)
                {
                    settingsFile.Configurations[0].Shared = settings.Configurations[0].Shared;
                    settingsFile.CloudServerSettings = settings.CloudServerSettings;
                    settingsFile.SentinelSquadGuid = settings.SentinelSquadGuid;
                    settingsFile.LastSquadGuid = settings.LastSquadGuid;
                    settingsFile.UpdateSettings = settings.UpdateSettings;
                }
                SaveSettings(SettingsFileServerPath, settingsFile);
            }
        }

        public ClientSettings GetClientSettings()
        {
            return _clientSettings;
        }

        /// <summary>
        /// Lookup order: with configID "x" not found, it recurses with null, tries DefaultConfigID,
        /// then falls back to the first configuration, and returns null only when the list is
        /// empty. An empty string skips the default lookup: "" is not null, so ?? keeps it, nothing
        /// matches, and the first configuration is returned.
        /// </summary>
        public ServerConfiguration GetServerConfiguration(string configID = null)
        {
            var result = _serverSettings.Configurations.FirstOrDefault(c => c.ID == (configID ?? _serverSettings.DefaultConfigID));
            if (result == null)
            {
                if (String.IsNullOrEmpty(configID))
                {
                    result = _serverSettings.Configurations.FirstOrDefault();
                }
                else
                {
                    return GetServerConfiguration(null);
                }
            }
            return result;
        }

        public ServerSettings GetServerSettings()
        {
            return _serverSettings;
        }

        /// <summary>
        /// Uses the fixed client settings reference. Scripts are cleared before serializing, so
        /// only the trait tree goes out.
        /// </summary>
        public LayoutInfo GetClientLayout(Licensing.LicenseStatusMode mode)
        {
            var resultObject = new LayoutInfo();
            var reference = Strings.MetaUIClientSettingsType;
            var meta = FetchReference(reference);
            meta.Javascripts.Clear(); // remove any javascript for the output
            resultObject.Traits = meta.Serialize();

            return resultObject;
        }

        /// <summary>
        /// Merges referenced trees into the loaded tree before serializing; no script resource is
        /// read here.
        /// </summary>
        public LayoutInfo GetServerLayout(string metaUIType)
        {
            var resultObject = new LayoutInfo();
            var reference = metaUIType;
            var json = GetResourceFile($"_MetaUI/{reference}.json", true);
            var tree = MetaUI.ReferenceHelper.LoadTree(json);
            MetaUI.ReferenceHelper.MergeReferences(tree);
            resultObject.Traits = tree.Serialize();
            return resultObject;
        }

        /// <summary>
        /// Reflects the current in-memory server settings, including the reduced set in free mode.
        /// </summary>
        private string GetServerMetaSettings()
        {
            var metaSettings = new MetaUI.MetaSettings();
            metaSettings.Load(_serverSettings);
            var it = metaSettings.Serialize(false);
            return it;
        }

        /// <summary>
        /// With an empty metaUIType only Settings is filled. Otherwise the traits are deserialized
        /// and serialized again with Formatting.None, which rewrites them as compact JSON.
        /// </summary>
        public IMetaStuff GetServerMetaStuff(string metaUIType)
        {
            LayoutInfo layout = null;
            if (!String.IsNullOrEmpty(metaUIType))
            {
                layout = GetServerLayout(metaUIType);
                var meta = JsonConvert.DeserializeObject<MetaUI.TraitTree>(layout.Traits);
                layout.Traits = JsonConvert.SerializeObject(meta, Formatting.None);
            }

            var ret = new MetaStuff();
            if (layout != null)
            {
                ret.Traits = layout.Traits;
                ret.Template = layout.Template;
            }
            ret.Settings = GetServerMetaSettings();

            return ret;
        }

        /// <summary>
        /// Both paths call Initialize: Deserialize calls it internally, and a fresh instance gets
        /// the SettingsBase constructor defaults first. Any read or parse failure is swallowed and
        /// treated like a missing file.
        /// </summary>
        private T LoadSettings<T>(string fileName) where T : SettingsBase
        {
            if (File.Exists(fileName))
            {
                try
                {
                    var json = File.ReadAllText(fileName);
                    var settings = SettingsBase.Deserialize<T>(json);
                    return settings;
                }
                catch
                {
                }
            }

            var result = Activator.CreateInstance<T>();
            result.Initialize();

            return result;
        }

        /// <summary>
        /// Overwrites the whole file; Serialize leaves out properties that equal their defaults.
        /// </summary>
        private void SaveSettings(string fileName, SettingsBase source)
        {
            var json = source.Serialize();
            File.WriteAllText(fileName, json);
        }

        /// <summary>
        /// These clean-ups apply only in memory and reach the file with the next save.
        /// </summary>
        public void LoadFromDisk()
        {
            _clientSettings = LoadSettings<ClientSettings>(SettingsFileClientPath);
            _serverSettings = LoadSettings<ServerSettings>(SettingsFileServerPath);

            // Configurations without an ID are dropped, because every lookup here matches by ID.
            _serverSettings.Configurations = _serverSettings.Configurations.Where(c => !String.IsNullOrEmpty(c.ID)).ToList();
            _serverSettings.Configurations.ForEach(c =>
            {
                c.Name = string.IsNullOrWhiteSpace(c.Name) ? Strings.TabConfigurationNew : c.Name;
            });

            _clientSettings.Configurations = _clientSettings.Configurations.Where(c => !String.IsNullOrEmpty(c.ID)).ToList();
            _clientSettings.Configurations.ForEach(c =>
            {
                c.Name = string.IsNullOrWhiteSpace(c.Name) ? Strings.TabConfigurationNew : c.Name;
            });

        }


        /// <summary>
        /// Returns a new array, but the elements are the same objects that sit in the live list.
        /// </summary>
        public IBaseConfiguration[] GetServerConfigurations()
        {
            return _serverSettings.Configurations.ToArray();
        }

        public string GetAlertSettings()
        {
            return string.Empty;
        }

        /// <summary>
        /// Returns the raw resources without merging references; the .json resource is required and
        /// the .html template is optional.
        /// </summary>
        public IMetaStuff GetMetaStuff(string resource)
        {
            var ret = new MetaStuff();
            ret.Traits = GetResourceFile($"_MetaUI/{resource}.json", true);
            ret.Template = GetResourceFile($"_MetaUI/{resource}.html", false);
            return ret;
        }


        private string MagHubSettingsFilePath { get { return Path.Combine(_settingsDirectory, "maghub_client_settings.json"); } }

        public MagHubClientSettings GetMagHubClientSettings()
        {
            lock (_magHubSettingsSyncRoot)
            {
                // A failed or missing read caches a fresh instance, so the file is not read again
                // until SaveMagHubClientSettings replaces the cache.
                if (_cachedMagHubSettings == null)
                {
                    try
                    {
                        if (File.Exists(MagHubSettingsFilePath))
                        {
                            _cachedMagHubSettings = JsonConvert.DeserializeObject<MagHubClientSettings>(File.ReadAllText(MagHubSettingsFilePath));
                        }
                    }
                    catch
                    {
                        // ignore
                    }

                    _cachedMagHubSettings = _cachedMagHubSettings ?? new MagHubClientSettings();
                }

                return _cachedMagHubSettings;
            }
        }

        public MagHubClientSettings SaveMagHubClientSettings(MagHubClientSettings settings)
        {
            lock (_magHubSettingsSyncRoot)
            {
                // The cache is updated only after the write succeeds, so a failing write leaves
                // the previous cached value.
                var json = JsonConvert.SerializeObject(settings, Formatting.Indented);
                File.WriteAllText(MagHubSettingsFilePath, json);

                _cachedMagHubSettings = settings;
            }

            return _cachedMagHubSettings;
        }

        public string ClearMaghubClientSettings()
        {
            try
            {
                // Changes the live in-memory instance first; in free mode the file receives
                // CloudServerSettings only under SaveServerSettings' merge condition.
                var settings = _serverSettings;
                settings.CloudServerSettings.SentinelConfigProtocolUrl = string.Empty;
                settings.CloudServerSettings.IsSentinelClient = false;
                SaveServerSettings(settings);

                return "Connection deleted";
            }
            catch (Exception)
            {
                return "Problem when deleting connection";
            }
        }

        /// <summary>
        /// Only a URL in ClientConfig mode is accepted. None gets a plain Exception and any other
        /// mode a CloudConnectConfigException. The live settings are changed in place before they
        /// are saved.
        /// </summary>
        public bool UseMagHubConfigUrl(string configUrl)
        {
            MagHubShared.MagHubConfigUrl maghubConfigUrl;
            if (!MagHubShared.MagHubConfigUrl.TryParse(configUrl, out maghubConfigUrl))
            {
                throw new ArgumentException("Specified Config URL is not valid: " + configUrl);
            }

            var settings = GetServerSettings();

            var cloudConnectSettings = settings.CloudServerSettings;

            if (maghubConfigUrl.Mode == MagHubShared.MagHubConfigMode.None)
            {
                throw new Exception("This URL is for MAGHUB BROKERS. Please enter your 2nd URL from the config page.");
            }
            else if (maghubConfigUrl.Mode == MagHubShared.MagHubConfigMode.ClientConfig)
            {
                cloudConnectSettings.IsSentinelClient = true;
                cloudConnectSettings.SentinelConfigProtocolUrl = configUrl;
            }
            else
            {
                throw new CloudConnectConfigException("This is not a valid URL from the config page. Please enter your 2nd URL from the config page. Current Mode: " + maghubConfigUrl.Mode.ToString());
            }

            SaveServerSettings(settings);

            return true;
        }

        public bool CanUseMaghubUrl()
        {
            var cloudConnectSettings = GetServerSettings().CloudServerSettings;
            var result = !cloudConnectSettings.IsSentinelClient;

            return result;
        }

        /// <summary>
        /// Falls back to the system temp path when no download folder is set.
        /// </summary>
        public string GetDownloadFolder()
        {
            var update_settings = GetServerSettings().UpdateSettings;

            if (string.IsNullOrEmpty(update_settings.DownloadFolder))
            {
                return Path.GetTempPath();
            }

            return update_settings.DownloadFolder;
        }

        /// <summary>
        /// PopulateObject fills a fresh configuration, so properties missing from the JSON keep
        /// their constructor defaults. An entry with the same ID is replaced in place, otherwise
        /// the configuration is appended. In free mode the save does not persist the configuration
        /// list.
        /// </summary>
        public void ReceiveServerConfig(string serverConfigJson)
        {
            var newConfig = new ServerConfiguration();
            SettingsBase.DeserializeInto(serverConfigJson, newConfig);
            var serverSetttings = GetServerSettings();
            lock (serverSetttings)
            {
                var existingIdx = serverSetttings.Configurations.FindIndex(sc => sc.ID == newConfig.ID);
                if (existingIdx < 0)
                    serverSetttings.Configurations.Add(newConfig);
                else
                    serverSetttings.Configurations[existingIdx] = newConfig;
                SaveServerSettings(serverSetttings);
            }
        }

        /// <summary>
        /// For example, " a, ,b" yields ["a","b"]: entries are trimmed and blank ones removed.
        /// </summary>
        public string[] GetCustomColumnNames()
        {
            return GetServerSettings()
                .CustomColumnNames.Split(',')
                .Select(s => s.Trim())
                .Where(s => s.Length > 0)
                .ToArray();
        }
    }
}
