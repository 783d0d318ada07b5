using System.Threading.Tasks;
using Remoting;
using Seldevel.Controller;

namespace e
{
    /// <summary>
    /// The engine as the app sees it over its connection to the engine service: the service's "IPingServer" singleton.
    /// </summary>
    public class eI : Remotable, IPingServer
    {
        public eI(string contractID, IClientTransport transport) : base(contractID, transport)
        {
        }

        public event Archive.CollectorStatusListener CollectionStatusEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.SettingsChangedHandler SettingsChangedEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.PersistenceUpdateHandler SessionPersistenceUpdated { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.StoppedHandler SquadListUpdated { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.SquadHandler SquadStartedRunning { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.ResetHandler SummaryListUpdated { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.QualityChangedHandler QualityChangedBatchEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.BatchTraceCompleteHandler BatchTraceComplete { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.AggregationStateHandler AggregationProcessStateChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.CompletedHandler MagnetoClientChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.MagnetoConnectionChangedHandler MagnetoConnectionChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.SentinelConnectionChangedHandler SentinelConnectionChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.MagnetoSentinelStatusHandler MagnetoSentinelOnlineStatusChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.SentinelOfflineHandler SentinelOfflineNotification { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.CloudConnectConfigChangeHandler MagHubProtocolConfigured { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Archive.MagnetoClientConnectionHandler MagnetoClientConnectionChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.SentinelClientChangedHandler SentinelClientConnectionChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.SentinelDataHandler SentinelLndDeviceDataReceived { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.MaghubMessageHandler MagHubMessageNeedsDisplayed { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.CloudConnectStatusHandler CloudConnectEnabled { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.AgentEnablementHandler AgentEnablementChanged { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.SessionRefusedHandler SessionRefusedEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.DataInfoHandler VersionUpdateEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.CloudConnectConfigUpdateHandler CloudConnectConfigChangedEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.TraceDataHandler CloudConnectDeactivated { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.DataDetailHandler SendSupportTicketEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.SidekickCommandHandler SidekickCommandCompletedEvent { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.CloudConnectAccountHandler CloudConnectAccountUpdated { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.ClientAlertActionHandler2 ClientAlertActionFired { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public event Annotations.ClientAlertActionHandler ClientAlertActionTested { add => SubscribeEvent(value); remove => UnsubscribeEvent(value); }
        public Seldevel.Model.IProgressInfo GetAggregationProcessInfo() => DoRemoteFunction<Seldevel.Model.IProgressInfo>(nameof(GetAggregationProcessInfo));
        public void ThrowTextException() => DoRemoteFunction(nameof(ThrowTextException));
        public bool IsPersistenceInitialized() => DoRemoteFunction<bool>(nameof(IsPersistenceInitialized));
        public Task<string> GetNewAgentConfigLink() => DoRemoteFunctionAsync<string>(nameof(GetNewAgentConfigLink));
        public Seldevel.Model.ICloudConnectSessionInfo[] GetCloudConnectSessionInfos() => DoRemoteFunction<Seldevel.Model.ICloudConnectSessionInfo[]>(nameof(GetCloudConnectSessionInfos));
        public Task<Seldevel.Model.ISentinelConnectionInfo> GetSentinelConnectionInfo() => DoRemoteFunctionAsync<Seldevel.Model.ISentinelConnectionInfo>(nameof(GetSentinelConnectionInfo));
        public Task<Seldevel.Model.IMagnetoConnectionInfo> GetMagnetoConnectionInfo() => DoRemoteFunctionAsync<Seldevel.Model.IMagnetoConnectionInfo>(nameof(GetMagnetoConnectionInfo));
        public Task<bool> IsMagnetoEnabledAsync() => DoRemoteFunctionAsync<bool>(nameof(IsMagnetoEnabledAsync));
        public bool IsMagnetoEnabled() => DoRemoteFunction<bool>(nameof(IsMagnetoEnabled));
        public Task<bool> IsSentinelEnabledAsync() => DoRemoteFunctionAsync<bool>(nameof(IsSentinelEnabledAsync));
        public bool IsSentinelEnabled() => DoRemoteFunction<bool>(nameof(IsSentinelEnabled));
        public Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf) => DoRemoteFunctionAsync<bool>(nameof(StartLndOnSentinel), sentinelID, requestGuid, useArp, useSsdp, useSubnetping, useZeroconf);
        public Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid) => DoRemoteFunctionAsync<bool>(nameof(StopLndOnSentinel), sentinelID, requestGuid);
        public void UseMagHubConfigUrl(string url, bool overrideMessaging = false) => DoRemoteFunction(nameof(UseMagHubConfigUrl), url, overrideMessaging);
        public string LoadSession(string sessionID) => DoRemoteFunction<string>(nameof(LoadSession), sessionID);
        public string CreateNewTrace(string targetDescription, System.Net.IPAddress targetIP, string targetHostname, string configID, System.TimeSpan traceInterval, string newSessionID, bool autoStart) => DoRemoteFunction<string>(nameof(CreateNewTrace), targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart);
        public Task<string> CreateNewTraceAsync(string targetDescription, System.Net.IPAddress targetIP, string targetHostname, string configID, System.TimeSpan traceInterval, string newSessionID, bool autoStart) => DoRemoteFunctionAsync<string>(nameof(CreateNewTraceAsync), targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart);
        public Task<string> CreateNewTraceOnSentinel(string uniqueId, string targetDescription, string configID, System.TimeSpan traceInterval, long sentinelID, string sentinelUniqueId, bool waitForFirstTrace, string targetCloudConnectAccountId = "", long DbID = 0) => DoRemoteFunctionAsync<string>(nameof(CreateNewTraceOnSentinel), uniqueId, targetDescription, configID, traceInterval, sentinelID, sentinelUniqueId, waitForFirstTrace, targetCloudConnectAccountId, DbID);
        public string GetCustomDataFolder() => DoRemoteFunction<string>(nameof(GetCustomDataFolder));
        public Seldevel.Controller.ICollector GetCollectorByID(string collectorID) => DoRemoteFunction<Seldevel.Controller.ICollector>(nameof(GetCollectorByID), collectorID);
        public Task<Seldevel.Controller.ICollector> GetCollectorByIDAsync(string collectorID) => DoRemoteFunctionAsync<Seldevel.Controller.ICollector>(nameof(GetCollectorByIDAsync), collectorID);
        public string GetCollectorIDBySessionID(string sessionID) => DoRemoteFunction<string>(nameof(GetCollectorIDBySessionID), sessionID);
        public ErrorReporting.TraceStatResult[] GetTraceStatsByWebRequests(Seldevel.Controller.IPingserverWebStatRequest[] requests, int[] StatDefIDs) => DoRemoteFunction<ErrorReporting.TraceStatResult[]>(nameof(GetTraceStatsByWebRequests), requests, StatDefIDs);
        public bool ContainsCollectorKey(string collectorID) => DoRemoteFunction<bool>(nameof(ContainsCollectorKey), collectorID);
        public bool HasAnyCollectors() => DoRemoteFunction<bool>(nameof(HasAnyCollectors));
        public int CollectorCount() => DoRemoteFunction<int>(nameof(CollectorCount));
        public string[] GetDatabaseIntegrity() => DoRemoteFunction<string[]>(nameof(GetDatabaseIntegrity));
        public void CloseCollector(string collectorID) => DoRemoteFunction(nameof(CloseCollector), collectorID);
        public int RunningCollectorCount() => DoRemoteFunction<int>(nameof(RunningCollectorCount));
        public string[] GetRunningCollectorsIDs() => DoRemoteFunction<string[]>(nameof(GetRunningCollectorsIDs));
        public void PauseAllRunningCollectors() => DoRemoteFunction(nameof(PauseAllRunningCollectors));
        public Seldevel.Controller.ICollectorSessionData[] GetCollectorSessionData() => DoRemoteFunction<Seldevel.Controller.ICollectorSessionData[]>(nameof(GetCollectorSessionData));
        public Seldevel.Model.IProgressInfo CreateProgressInfo() => DoRemoteFunction<Seldevel.Model.IProgressInfo>(nameof(CreateProgressInfo));
        public string LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newCollectorID, string targetDescription, bool bWorkspace = false, long SessionDBID = 0) => DoRemoteFunction<string>(nameof(LoadPP2), fileBytes, loaderID, numOfSamples, importToDB, newCollectorID, targetDescription, bWorkspace, SessionDBID);
        public string LoadPPSample(string filePath, string loaderID) => DoRemoteFunction<string>(nameof(LoadPPSample), filePath, loaderID);
        public Task<byte[]> SavePP2(string collectorID, System.DateTime startTime, System.DateTime endTime, int maxSampleCount, Seldevel.Licensing.LicenseStatusMode licenseMode) => DoRemoteFunctionAsync<byte[]>(nameof(SavePP2), collectorID, startTime, endTime, maxSampleCount, licenseMode);
        public void SaveCsv(string collectorID, System.IO.Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", Caching.TimeRange focusRange = null) => DoRemoteFunction(nameof(SaveCsv), collectorID, csvDataStream, wideFormat, dateFormat, focusRange);
        public void CloseAdHocsSessions() => DoRemoteFunction(nameof(CloseAdHocsSessions));
        public string DeleteSession(string sessionID) => DoRemoteFunction<string>(nameof(DeleteSession), sessionID);
        public Task<string> DeleteSessionAsync(string sessionID) => DoRemoteFunctionAsync<string>(nameof(DeleteSessionAsync), sessionID);
        public Seldevel.Persistence.ISessionSnapshot[] GetAllStoredSessions() => DoRemoteFunction<Seldevel.Persistence.ISessionSnapshot[]>(nameof(GetAllStoredSessions));
        public Task<long> GetSampleCountForSession(string sessionID) => DoRemoteFunctionAsync<long>(nameof(GetSampleCountForSession), sessionID);
        public Task<Seldevel.Persistence.ISessionSnapshot[]> GetUnloadedMagnetoSessions() => DoRemoteFunctionAsync<Seldevel.Persistence.ISessionSnapshot[]>(nameof(GetUnloadedMagnetoSessions));
        public Seldevel.Persistence.ISquad[] GetAllStoredSquads() => DoRemoteFunction<Seldevel.Persistence.ISquad[]>(nameof(GetAllStoredSquads));
        public Task<Seldevel.Persistence.ISquad[]> GetAllStoredSquadsAsync() => DoRemoteFunctionAsync<Seldevel.Persistence.ISquad[]>(nameof(GetAllStoredSquadsAsync));
        public Seldevel.Persistence.ISquad GetRunningSquad() => DoRemoteFunction<Seldevel.Persistence.ISquad>(nameof(GetRunningSquad));
        public bool IsRunningSquadUsingCustomHostValues() => DoRemoteFunction<bool>(nameof(IsRunningSquadUsingCustomHostValues));
        public Task<Seldevel.Persistence.ISquad> GetRunningSquadAsync() => DoRemoteFunctionAsync<Seldevel.Persistence.ISquad>(nameof(GetRunningSquadAsync));
        public void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true) => DoRemoteFunction(nameof(IncrementAdHocLoadCycles), deleteThreshold, blocking);
        public Task<Seldevel.Persistence.ISquad> StartNewSquad(string description) => DoRemoteFunctionAsync<Seldevel.Persistence.ISquad>(nameof(StartNewSquad), description);
        public void RenameSquad(string description) => DoRemoteFunction(nameof(RenameSquad), description);
        public void RenameOtherSquad(string squadGuid, string description) => DoRemoteFunction(nameof(RenameOtherSquad), squadGuid, description);
        public Task<Seldevel.Controller.OpenSquadResult> OpenSquad(string squadGuid) => DoRemoteFunctionAsync<Seldevel.Controller.OpenSquadResult>(nameof(OpenSquad), squadGuid);
        public void DeleteSquad(string squadGuid) => DoRemoteFunction(nameof(DeleteSquad), squadGuid);
        public Task<System.Collections.Generic.IEnumerable<Seldevel.Controller.ClientSentinelInfo>> GetSentinels() => DoRemoteFunctionAsync<System.Collections.Generic.IEnumerable<Seldevel.Controller.ClientSentinelInfo>>(nameof(GetSentinels));
        public Task<int> GetSentinelCount() => DoRemoteFunctionAsync<int>(nameof(GetSentinelCount));
        public Task<Seldevel.Controller.ClientSentinelInfo> CreateSentinel(string sentinelName) => DoRemoteFunctionAsync<Seldevel.Controller.ClientSentinelInfo>(nameof(CreateSentinel), sentinelName);
        public Task DeleteSentinel(string sentinelUniqueID, bool shouldUninstall = false) => DoRemoteFunctionAsync(nameof(DeleteSentinel), sentinelUniqueID, shouldUninstall);
        public Task ForceReconnect(string sentinelUniqueID) => DoRemoteFunctionAsync(nameof(ForceReconnect), sentinelUniqueID);
        public Task UpdateSentinelName(string sentinelUniqueID, string newName) => DoRemoteFunctionAsync(nameof(UpdateSentinelName), sentinelUniqueID, newName);
        public Task<Seldevel.Controller.SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID) => DoRemoteFunctionAsync<Seldevel.Controller.SentinelInfoWithSessionCounts>(nameof(GetSentinelInfo), hubSentinelID);
        public bool GetDisplayCloudConnectPage() => DoRemoteFunction<bool>(nameof(GetDisplayCloudConnectPage));
        public Task UpdateAgentFromConfig(Seldevel.Controller.CloudConnectAgentConfig config) => DoRemoteFunctionAsync(nameof(UpdateAgentFromConfig), config);
        public Task<string> EnableMagnetoFromLicense(string magnetoName) => DoRemoteFunctionAsync<string>(nameof(EnableMagnetoFromLicense), magnetoName);
        public Task<string> GetSentinelConfigLink(string sentinelUniqueId) => DoRemoteFunctionAsync<string>(nameof(GetSentinelConfigLink), sentinelUniqueId);
        public Task<string> GetSentinelConfigLinkID(string sentinelUniqueID) => DoRemoteFunctionAsync<string>(nameof(GetSentinelConfigLinkID), sentinelUniqueID);
        public Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail) => DoRemoteFunctionAsync<string>(nameof(SendSentinelMagicLink), sentinelUniqueID, destinationEmail);
        public Task<string> TestMagnetoConfiguration(string configUrl) => DoRemoteFunctionAsync<string>(nameof(TestMagnetoConfiguration), configUrl);
        public Task<string> TestSentinelConfiguration() => DoRemoteFunctionAsync<string>(nameof(TestSentinelConfiguration));
        public Task<string> GetAutoSentinelConfigLink() => DoRemoteFunctionAsync<string>(nameof(GetAutoSentinelConfigLink));
        public Seldevel.Controller.CloudConnectAgentConfig GetAgentConfigSettings() => DoRemoteFunction<Seldevel.Controller.CloudConnectAgentConfig>(nameof(GetAgentConfigSettings));
        public void ClearCloudConnectConfig() => DoRemoteFunction(nameof(ClearCloudConnectConfig));
        public Task<string> SendSentinelAutoConfigLink(string destinationEmail) => DoRemoteFunctionAsync<string>(nameof(SendSentinelAutoConfigLink), destinationEmail);
        public void CloseCollectors() => DoRemoteFunction(nameof(CloseCollectors));
        public void CloseDownSquad() => DoRemoteFunction(nameof(CloseDownSquad));
        public Task CloseDownSquadAsync() => DoRemoteFunctionAsync(nameof(CloseDownSquadAsync));
        public Seldevel.Settings.IBaseConfiguration GetConfiguration(string configID) => DoRemoteFunction<Seldevel.Settings.IBaseConfiguration>(nameof(GetConfiguration), configID);
        public string GetDefaultConfigID() => DoRemoteFunction<string>(nameof(GetDefaultConfigID));
        public System.TimeSpan GetDefaultTraceInterval() => DoRemoteFunction<System.TimeSpan>(nameof(GetDefaultTraceInterval));
        public Seldevel.Model.IHostStatDef[] GetAllHostStatDefs() => DoRemoteFunction<Seldevel.Model.IHostStatDef[]>(nameof(GetAllHostStatDefs));
        public Seldevel.Model.ISummary GetAllTargetsSummary() => DoRemoteFunction<Seldevel.Model.ISummary>(nameof(GetAllTargetsSummary));
        public Seldevel.Model.ISummary CreateNewSummary(string description) => DoRemoteFunction<Seldevel.Model.ISummary>(nameof(CreateNewSummary), description);
        public Seldevel.Model.ISummary CreateNewSummaryAutoNamed() => DoRemoteFunction<Seldevel.Model.ISummary>(nameof(CreateNewSummaryAutoNamed));
        public System.Collections.Generic.List<Seldevel.Model.ISummaryDetails> GetAllSummaryDetails() => DoRemoteFunction<System.Collections.Generic.List<Seldevel.Model.ISummaryDetails>>(nameof(GetAllSummaryDetails));
        public Seldevel.Model.ISummary FindSummaryByUniqueID(string summaryUniqueID) => DoRemoteFunction<Seldevel.Model.ISummary>(nameof(FindSummaryByUniqueID), summaryUniqueID);
        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID) => DoRemoteFunction(nameof(AddHostToSummary), summaryUniqueID, collectorID, hostID);
        public void DeleteSummary(string summaryUniqueID) => DoRemoteFunction(nameof(DeleteSummary), summaryUniqueID);
        public void DeleteAllSummaries() => DoRemoteFunction(nameof(DeleteAllSummaries));
        public void RenameSummary(string summaryName, string summaryUniqueID) => DoRemoteFunction(nameof(RenameSummary), summaryName, summaryUniqueID);
        public bool HasStoredSessions() => DoRemoteFunction<bool>(nameof(HasStoredSessions));
        public string GetServerVersion() => DoRemoteFunction<string>(nameof(GetServerVersion));
        public Seldevel.ExceptionManagement.ExceptionBundle CreateSupportTicketExceptionBundle(System.Exception ex = null) => DoRemoteFunction<Seldevel.ExceptionManagement.ExceptionBundle>(nameof(CreateSupportTicketExceptionBundle), ex);
        public void StartFlexMigration(bool bEnabled) => DoRemoteFunction(nameof(StartFlexMigration), bEnabled);
        public byte[] GetMasterDataFileCopy() => DoRemoteFunction<byte[]>(nameof(GetMasterDataFileCopy));
        public long? GetLegacySessionFileSize() => DoRemoteFunction<long?>(nameof(GetLegacySessionFileSize));
        public bool SendSentinelSupportTicketMessage(long sentinelID) => DoRemoteFunction<bool>(nameof(SendSentinelSupportTicketMessage), sentinelID);
        public Seldevel.Persistence.ISessionSnapshot GetStoredSessionSnapshot(string sessionID) => DoRemoteFunction<Seldevel.Persistence.ISessionSnapshot>(nameof(GetStoredSessionSnapshot), sessionID);
        public void SendSupportTicket(string name, string email, string problemStatement, string webClientLog) => DoRemoteFunction(nameof(SendSupportTicket), name, email, problemStatement, webClientLog);
        public void InitSentinelCollectors() => DoRemoteFunction(nameof(InitSentinelCollectors));
        public System.Collections.Generic.List<Seldevel.PacketGenerator.IPacketGenInfo> PacketGenerators() => DoRemoteFunction<System.Collections.Generic.List<Seldevel.PacketGenerator.IPacketGenInfo>>(nameof(PacketGenerators));
        public System.Collections.Generic.List<Seldevel.PacketGenerator.INetworkInterfaceData> NetworkInterfaces() => DoRemoteFunction<System.Collections.Generic.List<Seldevel.PacketGenerator.INetworkInterfaceData>>(nameof(NetworkInterfaces));
        public Task<string[]> GetSummaryIdsForCollector(string collectorId, int hostId) => DoRemoteFunctionAsync<string[]>(nameof(GetSummaryIdsForCollector), collectorId, hostId);
        public void ReceiveServerConfiguration(string serverConfigJson) => DoRemoteFunction(nameof(ReceiveServerConfiguration), serverConfigJson);
        public Task<Seldevel.Controller.ICollector> GetCollectorBySessionId(string sessionId) => DoRemoteFunctionAsync<Seldevel.Controller.ICollector>(nameof(GetCollectorBySessionId), sessionId);
        public void StopRemoteGenerators() => DoRemoteFunction(nameof(StopRemoteGenerators));
        public Task LoadSessionsForAdoption(System.Collections.Generic.IEnumerable<string> sessionIDs) => DoRemoteFunctionAsync(nameof(LoadSessionsForAdoption), sessionIDs);
        public Task SendSidekickCommand(string command) => DoRemoteFunctionAsync(nameof(SendSidekickCommand), command);
        public Seldevel.Settings.IMetaStuff GetSettingMetaUI(string metaUIType) => DoRemoteFunction<Seldevel.Settings.IMetaStuff>(nameof(GetSettingMetaUI), metaUIType);
        public MetaUI.MetaSettings GetNewServerConfig() => DoRemoteFunction<MetaUI.MetaSettings>(nameof(GetNewServerConfig));
        public Seldevel.Settings.IMetaStuff GetPacketTypeMeta(string genName) => DoRemoteFunction<Seldevel.Settings.IMetaStuff>(nameof(GetPacketTypeMeta), genName);
        public void SaveMetaSettings(MetaUI.MetaSettings settings) => DoRemoteFunction(nameof(SaveMetaSettings), settings);
        public Seldevel.Settings.IBaseConfiguration[] GetConfigurations() => DoRemoteFunction<Seldevel.Settings.IBaseConfiguration[]>(nameof(GetConfigurations));
    }
}
