using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using aka;
using DeviceDiscovery;
using ErrorReporting;
using MetaUI;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Settings;

namespace AlertClient
{
    public partial class CloudConnectHost
    {
        private ProgressInfo aggregationProgress;

        #region IPingServerSettings

        public IMetaStuff GetSettingMetaUI(string metaUIType)
        {
            return settingsStore.GetServerMetaStuff(metaUIType);
        }

        public MetaSettings GetNewServerConfig()
        {
            return new MetaSettings(settingsStore.CreateServerConfiguration());
        }

        /// <summary>
        /// The settings page of the ping type (a packet generator's id); null for an unknown one.
        /// </summary>
        public IMetaStuff GetPacketTypeMeta(string genName)
        {
            return HubConfiguration.PacketGenInfoList.FirstOrDefault(info => string.Equals(info.ID, genName, StringComparison.OrdinalIgnoreCase))?.GetSettingMeta();
        }

        /// <summary>
        /// Takes the server settings a settings page changed, stores them and tells the clients.
        /// </summary>
        public void SaveMetaSettings(MetaSettings settings)
        {
            ServerSettings serverSettings = settingsStore.GetServerSettings();
            settings.Root.Save(serverSettings);
            settingsStore.SaveServerSettings(serverSettings);
            // the saved configurations are new objects: the collectors take theirs again, keeping the route they trace
            foreach (CallSession collector in GetAllCollectors())
            {
                bool fullRoute = collector.IsTracingFullRoute;
                collector.SetConfiguration(collector.GetConfigurationID());
                collector.IsTracingFullRoute = fullRoute;
            }
            retryHandlers?.Invoke(new SettingsChangedEventArgs());
        }

        public IBaseConfiguration[] GetConfigurations()
        {
            return settingsStore.GetServerConfigurations();
        }

        #endregion

        public IBaseConfiguration GetConfiguration(string configID)
        {
            return settingsStore.GetServerConfiguration(configID);
        }

        public string GetDefaultConfigID()
        {
            return settingsStore.GetServerSettings().DefaultConfigID;
        }

        public TimeSpan GetDefaultTraceInterval()
        {
            return settingsStore.GetServerConfiguration().Engine.TraceInterval;
        }

        public string GetServerVersion()
        {
            return Clock.GetVersion();
        }

        /// <summary>
        /// The folder of the program's data: the database folder of the settings, else the data folder.
        /// </summary>
        public string GetCustomDataFolder()
        {
            string folder = settingsStore.GetServerSettings().DatabaseFolder;
            return string.IsNullOrEmpty(folder) ? dataDirectory : folder;
        }

        /// <summary>
        /// The session storage answers for its sessions, or there is none.
        /// </summary>
        public string[] GetDatabaseIntegrity()
        {
            if (persistenceStore == null)
                return new[] { Messages2.NoSessionStorage() };
            persistenceStore.GetSnapshots();
            return new[] { Messages2.IntegrityOk() };
        }

        /// <summary>
        /// The session storage's data for a support ticket; null without one.
        /// </summary>
        public byte[] GetMasterDataFileCopy()
        {
            return persistenceStore?.ExportSessions();
        }

        /// <summary>
        /// Sessions of older versions are not kept in a file of their own by this version: there is none.
        /// </summary>
        public long? GetLegacySessionFileSize()
        {
            return null;
        }

        /// <summary>
        /// Turns the aggregation of stored samples on or off; on, it runs over the collectors at once, as the aggregation
        /// process clients follow.
        /// </summary>
        public void StartFlexMigration(bool bEnabled)
        {
            ServerSettings serverSettings = settingsStore.GetServerSettings();
            serverSettings.FlexMigrationEnabled = bEnabled;
            settingsStore.SaveServerSettings(serverSettings);
            if (!bEnabled || aggregationProgress != null)
                return;
            aggregationProgress = new ProgressInfo(Transport);
            probeHandler?.Invoke(new AggregationProcessState { Started = true });
            Task.Run(() =>
            {
                CallSession[] collectors = GetServedCollectors();
                for (int i = 0; i < collectors.Length && !aggregationProgress.CancelTokenSource.IsCancellationRequested; i++)
                {
                    collectors[i].ProcessSampleSetAggregation(aggregationProgress);
                    aggregationProgress.UpdateProgress(100f * (i + 1) / collectors.Length, collectors[i].OriginalTarget);
                }
            }).ContinueWith(task =>
            {
                if (task.IsFaulted)
                    RaiseException(task.Exception.GetBaseException());
                aggregationProgress = null;
                probeHandler?.Invoke(new AggregationProcessState { Started = false });
            });
        }

        public IProgressInfo GetAggregationProcessInfo()
        {
            return aggregationProgress;
        }

        /// <summary>
        /// An exception bundle for a support ticket (of the exception, if one is given) with the engine's health report and
        /// the settings.
        /// </summary>
        public ExceptionBundle CreateSupportTicketExceptionBundle(Exception ex = null)
        {
            ExceptionBundle bundle = new ExceptionBundle(ex ?? new Exception(Messages2.SupportTicketBundle()));
            List<string> state = new List<string>
            {
                ServerHealthReports.CheckDatabaseIntegrity(this, CancellationToken.None).GetAwaiter().GetResult(),
                ServerHealthReports.GetCollectorStatus(this, CancellationToken.None).GetAwaiter().GetResult()
            };
            state.AddRange(ServerHealthReports.CollectAllDiagnostics(Path.GetDirectoryName(settingsStore.SettingsFileServerPath), this, CancellationToken.None).GetAwaiter().GetResult());
            bundle.SystemState = state;
            bundle.SerializedSettings = settingsStore.GetPersistedSettingsDump();
            return bundle;
        }

        /// <summary>
        /// Passes a support ticket written in the web interface to the client that sends tickets.
        /// </summary>
        public void SendSupportTicket(string name, string email, string problemStatement, string webClientLog)
        {
            supportTicketSent?.Invoke(new SendSupportTicketArgs { Name = name, Email = email, ProblemStatement = problemStatement, WebClientLog = webClientLog, Source = Messages2.WebSupportSource() });
        }
    }
}
