using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using aka;
using Annotations;
using App.Metrics;
using Caching;
using DeviceDiscovery;
using Events;
using IcmpSockets;
using MagHubClient;
using MagHubShared;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.Serialization;
using MagHubShared.SessionSyncState;
using Nito.AsyncEx;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.NetworkDiscovery;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace AlertClient
{
    /// <summary>
    /// The engine's PingPlotter Cloud side: this engine as an agent (sentinel) the hub commands, or as a console (Magneto)
    /// that commands its agents through the hub; their config URLs and links, and their connection state.
    /// </summary>
    public partial class CloudConnectHost
    {
        private readonly ConcurrentDictionary<string, AsyncLock> _lockBySessionUniqueId = new ConcurrentDictionary<string, AsyncLock>();

        /// <summary>
        /// Sets up the cloud clients the settings ask for and connects them.
        /// </summary>
        public void InitSentinelCollectors()
        {
            EnsureHubService().UpdateMagHubClients(true);
        }

        private MagHubService EnsureHubService()
        {
            if (hubService == null)
            {
                var service = new MagHubService(ApplicationSettings(), Clock.GetMachineId(), GetServerVersion());
                service.SentinelClientCreated += OnSentinelClientCreated;
                hubService = service;
            }
            return hubService;
        }

        // The agent answers what the hub asks of it, and reports its connection.
        private void OnSentinelClientCreated(SentinelClient client)
        {
            client.ContextException += (ex, connecting) => OnConnectionError(ex);
            client.ConnectionStateChanged += state =>
            {
                licenseHandlers?.Invoke(new SentinelClientConnectionChangedArgs { State = (int)state });
                disconnectHandlers?.Invoke(new SentinelConnectionChangedArgs { Connected = state.IsConnected() });
            };
            client.ConnectionEstablished += client.SendClientDetails;
            client.SentinelSessionClosed += close => CloseSentinelSession(close.SessionUniqueID);
            client.SyncStatesUpdated += states => ApplySentinelSyncStates(client, states);
            client.MessageInboxObservable.Subscribe(message => FileWatch.TaskHelper.OnFault(OnSentinelMessageAsync(client, message), OnConnectionError));
        }

        private async Task OnSentinelMessageAsync(SentinelClient client, object message)
        {
            switch (message)
            {
                case SentinelSupportTicketMessage ticket:
                    OnSupportTicketReceived(ticket);
                    break;
                case SidekickTargetLookupMessage lookup:
                    client.SendSidekickTargetLookupResult(await LookupSidekickTargetAsync(lookup));
                    break;
                case LndRequestMessage request:
                    await client.SendOutboundMessage(new LndRequestAcceptedMessage { SentinelID = client.SentinelID, RequestGuid = request.RequestGuid, MagnetoUniqueID = request.MagnetoUniqueID });
                    var devices = await clientFactory().DiscoverAsync(Messages2.LocalNetworkName());
                    await client.SendOutboundMessage(new LndDataMessage { SentinelID = client.SentinelID, RequestGuid = request.RequestGuid, MagnetoUniqueID = request.MagnetoUniqueID, LndDevices = ToLndDevices(devices.ToArray()) });
                    break;
                case CreateNewSessionMessage request:
                    await client.SendOutboundMessage(await CreateSentinelSessionAsync(client, request));
                    break;
                case SessionSyncStatesMessage syncStates:
                    client.UpdateSyncStateList(syncStates.SyncStates ?? new SentinelSessionSyncState[0]);
                    break;
                case AutoUpdateMessage update:
                    await Task.Run(() => statusChangedHandlers?.Invoke(new VersionUpdateArgs { Version = update.Version, FileBytes = update.FileBytes }));
                    break;
            }
        }

        // A trace a console asked this agent for: a session of its own in Sentinel mode, stored (one stored already is
        // reopened), started and answered with its target's address; asked again, the session that runs is answered.
        private async Task<CreateNewSessionResultMessage> CreateSentinelSessionAsync(SentinelClient client, CreateNewSessionMessage request)
        {
            var result = new CreateNewSessionResultMessage
            {
                RequestUniqueID = request.RequestUniqueID,
                SentinelID = client.SentinelID,
                SentinelUniqueID = client.SentinelUniqueID,
                SessionUniqueID = request.SessionUniqueId,
                SessionID = request.SessionID,
                MagnetoUniqueID = request.MagnetoUniqueID
            };
            using (await _lockBySessionUniqueId.GetOrAdd(request.SessionUniqueId, _ => new AsyncLock()).LockAsync())
            {
                CallSession collector = FindSessionById(request.SessionUniqueId);
                if (collector == null)
                {
                    string configID;
                    try
                    {
                        configID = ReceiveSentinelConfiguration(request);
                    }
                    catch (Exception ex)
                    {
                        result.RefusedReason = SessionRefusedReason.ConfigurationError;
                        result.ErrorMessage = ex.Message;
                        return result;
                    }

                    TargetResolver target = TargetResolver.A(request.TargetDescription, false);
                    IPAddress address;
                    try
                    {
                        address = AddressResolver.Resolve(timer, target);
                    }
                    catch (Exception ex) when (ex is AddressResolutionException || ex is SocketException)
                    {
                        result.ErrorMessage = string.Format(Messages2.TargetNotResolved(), request.TargetDescription, ex.Message);
                        return result;
                    }
                    collector = StartSentinelSession(client, request, configID, address, target.StaticIPAddress.Equals(IPAddress.None) ? target.HostName : null);
                }
                result.Successful = true;
                result.TargetIPAddress = collector.TargetHost.IPAddress.ToString();
                result.TargetHostname = collector.TargetHost.HostName;
            }
            return result;
        }

        // The console's configuration (its JSON, when it sends one) joins this agent's, with this agent's packet type of the
        // console's generic one; returns its id.
        private string ReceiveSentinelConfiguration(CreateNewSessionMessage request)
        {
            if (!string.IsNullOrEmpty(request.ConfigJson))
                ReceiveServerConfiguration(request.ConfigJson);
            ServerConfiguration config = ApplicationSettings().GetServerConfiguration(request.ConfigID);
            if (!string.IsNullOrEmpty(request.GenericPacketType))
                config.Engine.PingTypeID = HubConfiguration.PacketGenInfoList.GetIdByGenericTypeName(request.GenericPacketType);
            return config.ID;
        }

        private CallSession StartSentinelSession(SentinelClient client, CreateNewSessionMessage request, string configID, IPAddress address, string hostName)
        {
            ISessionSnapshot stored = persistenceStore.GetSnapshot(request.SessionUniqueId);
            ICollectorSession store = persistenceStore.OpenSession(request.SessionUniqueId, false) ?? persistenceStore.CreateSessionWithOptions(request.SessionUniqueId, request.TargetDescription, request.MagnetoUniqueID, request.TargetDescription, client.SentinelID, request.SessionID, CollectorMode.Sentinel, false, false, request.SessionID);
            CallSession collector = StartNewPingSession(CollectorMode.Sentinel, request.SessionUniqueId, request.SessionID, request.MagnetoUniqueID, client.SentinelUniqueID, client.SentinelID, onMagnetoDisconnect: null);
            store.SetPersistenceMode(SessionPersistenceMode.PersistLocally);
            collector.SetController(store.GetController());
            collector.SetSessionPersistenceStore(store);
            // a stored session (as after a restart) goes on with its hosts and sample sets, so the console gets those it lacks
            if (stored != null)
            {
                store.TryAddHost(collector.SampleSet, collector.Hosts, false);
                collector.EnsureSampleRangeLoaded(stored.StartTime, stored.EndTime, 0, -1);
            }
            collector.SetTargetDescription(request.TargetDescription, address, hostName);
            collector.SetConfiguration(configID);
            if (request.TraceInterval > 0)
                collector.SetTraceInterval(TimeSpan.FromMilliseconds(request.TraceInterval));

            client.AddSessionSyncState(new SentinelSessionSyncState
            {
                SentinelID = client.SentinelID,
                SessionID = request.SessionID,
                SessionUniqueID = request.SessionUniqueId,
                OriginalTarget = request.TargetDescription,
                TraceInterval = request.TraceInterval,
                TraceStatus = TraceStatusEnum.Running,
                ConfigurationID = configID,
                ConfigurationJSON = request.ConfigJson,
                GenericPacketType = request.GenericPacketType
            });
            // a host whose name changed is numbered again, so that it goes out again
            collector.HostNameChanged += args => collector.Hosts.GetHostByHostID(args.HostID)?.SetLastUpdated(0);
            collector.TraceCompleteEvent += args => FileWatch.TaskHelper.OnFault(SendSentinelSessionDataAsync(client, collector, request.SessionID, request.MagnetoUniqueID), OnConnectionError);
            collector.Start();
            AddPingSession(collector);
            return collector;
        }

        // Sends the console what the hub does not hold of the session yet (what follows its sync state): the hosts and routes
        // before the sample sets that use them, then the comments. A host is numbered when it is new or changed (past the
        // hub's last one, so that it goes out, also after a restart), a sample set once it is stored (the storage is given a
        // second for the queued ones; one stored later goes with the next trace).
        private async Task SendSentinelSessionDataAsync(SentinelClient client, CallSession collector, long sessionID, string magnetoUniqueID)
        {
            using (await _lockBySessionUniqueId.GetOrAdd(collector.SessionID, _ => new AsyncLock()).LockAsync())
            {
                if (!client.IsConnected || FindSessionById(collector.SessionID) != collector)
                    return;
                for (int wait = 0; wait < 50 && persistenceStore.HasPendingChanges(); wait++)
                    await Task.Delay(20);
                SentinelSessionSyncState state = client.GetSyncStateForSession(sessionID);
                NetworkHost[] hosts = collector.Hosts.GetHosts();
                long lastHostUpdate = hosts.Select(host => host.GetLastUpdated()).Append(state.LastHostUpdateID).Max();
                foreach (NetworkHost host in hosts.Where(host => host.GetLastUpdated() == 0))
                    host.SetLastUpdated(++lastHostUpdate);
                TimedEntry[] samples;
                using (collector.SampleSet.BeginOperation(nameof(SendSentinelSessionDataAsync)))
                    samples = collector.SampleSet.Timeline.Values.Where(sample => sample.Version > state.LastSampleSetID).ToArray();

                await SendSessionDataAsync(client, state, magnetoUniqueID, hosts.Select(host => host.ToHostMessageData()));
                await SendSessionDataAsync(client, state, magnetoUniqueID, samples.Select(sample => sample.Entry).Distinct().Select(route => route.ToRouteMessageData()));
                await SendSessionDataAsync(client, state, magnetoUniqueID, samples.Select(sample => sample.ToSampleSetMessageData()));
                await SendSessionDataAsync(client, state, magnetoUniqueID, collector.GetComments().Cast<Comment>().Select(comment => comment.ToCommentMessageData()));
            }
        }

        // The items of one kind past the sync state's last one, in one message; the sync state then holds the last sent.
        private static async Task SendSessionDataAsync<T>(SentinelClient client, SentinelSessionSyncState state, string magnetoUniqueID, IEnumerable<T> items) where T : ISentinelMessageIncrementingData
        {
            SessionDataType dataType = SessionDataTypeMapping.GetSessionDataType<T>();
            T[] data = items.Where(item => item.ObjectID > state.GetProp(dataType)).OrderBy(item => item.ObjectID).ToArray();
            if (data.Length == 0 || !client.IsConnected)
                return;
            await client.SendOutboundMessage(new SessionDataUpdateMessage
            {
                SentinelID = state.SentinelID,
                SessionID = state.SessionID,
                SessionUniqueID = state.SessionUniqueID,
                MagnetoUniqueID = magnetoUniqueID,
                DataType = dataType,
                Data = Serializer.Instance.Pack(typeof(T[]), data)
            });
            state.SetProp(dataType, data[data.Length - 1].ObjectID);
        }

        // The hub's sync states name the sessions this agent runs: one it no longer names closes, one it holds stopped
        // pauses, one it holds running runs (a stored one not loaded, as after a restart, is opened and started); each goes
        // on sending from the data the hub holds.
        private void ApplySentinelSyncStates(SentinelClient client, SentinelSessionSyncState[] states)
        {
            foreach (CallSession collector in GetAllCollectors().Where(c => c.Mode == CollectorMode.Sentinel))
            {
                SentinelSessionSyncState state = states.FirstOrDefault(s => s.SessionUniqueID == collector.SessionID);
                if (state == null)
                    CloseCollector(collector.CollectorID);
                else if (state.TraceStatus == TraceStatusEnum.Stopped)
                    collector.Pause();
                else if (state.TraceStatus == TraceStatusEnum.Running)
                    collector.Start();
            }
            foreach (SentinelSessionSyncState state in states.Where(s => s.TraceStatus == TraceStatusEnum.Running && FindSessionById(s.SessionUniqueID) == null))
            {
                ISessionSnapshot stored = persistenceStore.GetSnapshot(state.SessionUniqueID);
                if (stored?.CollectorMode == CollectorMode.Sentinel)
                    FileWatch.TaskHelper.OnFault(CreateSentinelSessionAsync(client, new CreateNewSessionMessage { SessionUniqueId = state.SessionUniqueID, SessionID = state.SessionID, MagnetoUniqueID = stored.MagnetoID, TargetDescription = state.OriginalTarget, TraceInterval = (uint)state.TraceInterval, ConfigID = state.ConfigurationID, ConfigJson = state.ConfigurationJSON, GenericPacketType = state.GenericPacketType }), OnConnectionError);
            }
        }

        private void CloseSentinelSession(string sessionUniqueID)
        {
            CallSession collector = FindSessionById(sessionUniqueID);
            if (collector?.Mode == CollectorMode.Sentinel)
                CloseCollector(collector.CollectorID);
        }

        private LndDeviceData[] ToLndDevices(DiscoveredDeviceInfoDTO[] devices)
        {
            return devices.Select(device => new LndDeviceData
            {
                IP = device.IPString,
                MacVendorInfo = device.MacVendorInfo,
                MacAddress = device.MacAddressString,
                ResponseLatency = device.ResponseLatency,
                DiscoveryProtocols = device.DiscoveryProtocols,
                Descriptions = device.Descriptions,
                Hostname = device.Hostname
            }).ToArray();
        }

        // The console reports its connection, and the devices its agents' discoveries find.
        private void OnMagnetoClientCreated(MagnetoClient client)
        {
            client.ConnectionStateChanged += state =>
            {
                OnClientConnectionChanged(new MagnetoClientConnectionChangedArgs { State = (int)state });
                if (state.IsConnected())
                    OnMagnetoConnected();
                else
                    connectHandlers?.Invoke(new MagnetoConnectionChangedArgs { Connected = false });
            };
            client.MessageReceived += message =>
            {
                if (message is LndDataMessage data)
                {
                    foreach (LndDeviceData device in data.LndDevices ?? new LndDeviceData[0])
                        cachedSession?.Invoke(new SentinelLndDeviceDataArgs { SentinelID = data.SentinelID, IP = device.IP, MacVendorInfo = device.MacVendorInfo, MacAddress = device.MacAddress, ResponseLatency = device.ResponseLatency, DiscoveryProtocols = device.DiscoveryProtocols, Descriptions = device.Descriptions, Hostname = device.Hostname });
                }
            };
            OnSessionReset();
        }

        /// <summary>
        /// Sets the engine up by a config URL from the cloud's config page: an agent URL goes into the settings and
        /// connects the agent, a console URL connects the console, an activation URL activates this engine as a console.
        /// With <paramref name="overrideMessaging"/> the caller tells the clients of the change itself.
        /// </summary>
        public void UseMagHubConfigUrl(string url, bool overrideMessaging = false)
        {
            MagHubService service = EnsureHubService();
            MagHubConfigUrl configUrl;
            if (MagHubConfigUrl.TryParse(url, out configUrl) && configUrl.Mode == MagHubConfigMode.MagnetoConfig)
            {
                UseMagnetoConfigUrl(configUrl);
            }
            else if (configUrl?.Mode == MagHubConfigMode.Activation)
            {
                service.ActivationHub = configUrl.MagHubServers[0];
                FileWatch.TaskHelper.OnFault(ActivateMagnetoAsync(new Uri(url).Query), OnConnectionError);
            }
            else
            {
                ApplicationSettings().UseMagHubConfigUrl(url);
                service.UpdateMagHubClients(true);
            }

            var args = new CloudConnectConfigChangedArgs { MagnetoEnabled = IsMagnetoEnabled(), SentinelEnabled = IsSentinelEnabled() };
            nodeDescriptor?.Invoke(args);
            if (!overrideMessaging)
                metrics?.Invoke(args);
        }

        private void UseMagnetoConfigUrl(MagHubConfigUrl configUrl)
        {
            MagHubService service = EnsureHubService();
            service.UseMagnetoConfigUrl(configUrl);
            OnMagnetoClientCreated(service.MagnetoClient);
        }

        public void ClearCloudConnectConfig()
        {
            ApplicationSettings().ClearMaghubClientSettings();
            hubService?.UpdateMagHubClients(false);
            metrics?.Invoke(new CloudConnectConfigChangedArgs { MagnetoEnabled = IsMagnetoEnabled(), SentinelEnabled = IsSentinelEnabled() });
        }

        private void HandleConnectionException(ConnectionException ex)
        {
            OnConnectionError(ex);
            throw new CloudConnectException(ex.Message);
        }

        public bool IsSentinelEnabled()
        {
            return ApplicationSettings().GetServerSettings().CloudServerSettings.IsSentinelClient;
        }

        public Task<bool> IsSentinelEnabledAsync() => Task.FromResult(IsSentinelEnabled());

        public bool IsMagnetoEnabled()
        {
            return hubService?.MagnetoClient != null;
        }

        public Task<bool> IsMagnetoEnabledAsync() => Task.FromResult(IsMagnetoEnabled());

        public bool GetDisplayCloudConnectPage()
        {
            return LicenseProvider?.Invoke()?.IsCloudConnectEnabled() ?? false;
        }

        public Task<ISentinelConnectionInfo> GetSentinelConnectionInfo()
        {
            SentinelClient client = hubService?.SentinelClient;
            return Task.FromResult<ISentinelConnectionInfo>(new SentinelConnectionInfo
            {
                ConnectionState = client?.ConnectionState ?? MagHubClientConnectionState.Disconnected,
                OpenSentinelSessions = GetAllCollectors().Count(c => c.Mode == CollectorMode.Sentinel),
                LastConnectionErrorMessage = client?.LastConnectionErrorMessage
            });
        }

        public Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo()
        {
            MagnetoClient client = hubService?.MagnetoClient;
            return Task.FromResult<IMagnetoConnectionInfo>(new MagnetoConnectionInfo
            {
                ConnectionState = client?.ConnectionState ?? MagHubClientConnectionState.Disconnected,
                OpenMagnetoSessions = GetAllCollectors().Count(c => c.Mode == CollectorMode.Magneto),
                LastConnectionErrorMessage = client?.LastConnectionErrorMessage,
                MagnetoUniqueId = client?.MagnetoUniqueID
            });
        }

        public CloudConnectAgentConfig GetAgentConfigSettings()
        {
            CloudServerSettings cloudSettings = ApplicationSettings().GetServerSettings().CloudServerSettings;
            return new CloudConnectAgentConfig { MachineID = Clock.GetMachineId(), AgentName = cloudSettings.AgentName, ConfigLinkID = cloudSettings.AgentLinkID };
        }

        public Task UpdateAgentFromConfig(CloudConnectAgentConfig config) => EnableCloudConnectAgent(config);

        public async Task<string> EnableMagnetoFromLicense(string magnetoName)
        {
            ILicense license = LicenseProvider?.Invoke();
            if (license == null || !license.IsCloudConnectEnabled())
                throw new Exception(Messages2.CloudConnectEnabledErrorText());

            var response = await EnsureHubService().EnableMagnetoFromLicense(license.LicenseKeyCode, magnetoName);
            if (!response.Success)
                return response.ErrorMessage;
            OnMagnetoClientCreated(hubService.MagnetoClient);
            return response.MagnetoConfigUrl;
        }

        public async Task<string> TestMagnetoConfiguration(string configUrl)
        {
            if (!MagHubConfigUrl.TryParse(configUrl, out MagHubConfigUrl url) || url.Mode != MagHubConfigMode.MagnetoConfig)
                throw new CloudConnectConfigException("Not a console config URL: " + configUrl);
            UseMagnetoConfigUrl(url);
            return await WaitForMagnetoConnection();
        }

        public Task<string> TestSentinelConfiguration() => WaitForSentinelConnection();

        public Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf)
            => SendLndRequest(sentinelID, requestGuid, useArp, useSsdp, useSubnetping, useZeroconf);

        public Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid) => SendLndStop(sentinelID, requestGuid);

        public Task<int> GetSentinelCount() => CountSentinelsAsync();

        public Task<string> GetNewAgentConfigLink() => GetAutoSentinelConfigLink();

        public Task<string> GetSentinelConfigLink(string sentinelUniqueId) => GetMagnetoSentinelConfigLinkFromSentinelInfo(sentinelUniqueId);

        /// <summary>
        /// The id an agent's config link ends with.
        /// </summary>
        public async Task<string> GetSentinelConfigLinkID(string sentinelUniqueID)
        {
            string link = await GetSentinelConfigLink(sentinelUniqueID);
            return link.Substring(link.LastIndexOf('/') + 1);
        }

        // Where the hub serves an agent's config file, up to the config link's id.
        private string GetConfigFileLinkFromGuid()
        {
            return new Uri(hubService.MagnetoClient.HubEndPoint, "config/").ToString();
        }

        public async Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail)
        {
            return await GetMagnetoMagicLink(destinationEmail, await GetSentinelConfigLink(sentinelUniqueID));
        }

        public async Task<string> SendSentinelAutoConfigLink(string destinationEmail)
        {
            return await GetMagnetoMagicLink(destinationEmail, await GetAutoSentinelConfigLink());
        }

        public bool SendSentinelSupportTicketMessage(long sentinelID)
        {
            MagnetoClient magnetoClient = hubService?.MagnetoClient;
            return magnetoClient != null && magnetoClient.MagnetoMessageOutboxQueue.Post(new SentinelSupportTicketMessage { SentinelID = sentinelID, MagnetoUniqueID = magnetoClient.MagnetoUniqueID });
        }

        /// <summary>
        /// A trace on an agent, run for this console; returns the session's id.
        /// </summary>
        public Task<string> CreateNewTraceOnSentinel(string uniqueId, string targetDescription, string configID, TimeSpan traceInterval, long sentinelID, string sentinelUniqueId, bool waitForFirstTrace, string targetCloudConnectAccountId = "", long DbID = 0)
        {
            return EnableMagHubSentinel(DbID, uniqueId, targetDescription, targetDescription, traceInterval, configID, targetCloudConnectAccountId, sentinelID);
        }

        // A collector of a cloud session, not started yet.
        private CallSession StartNewPingSession(CollectorMode mode, string sessionUniqueId, long sessionID, string magnetoUniqueID, string sentinelUniqueID, long sentinelID, Action onMagnetoDisconnect)
        {
            return new CallSession(Transport, settingsStore, sessionUniqueId, mode) { NameResolver = timer, SentinelID = sentinelUniqueID, HubSentinelID = sentinelID };
        }

        /// <summary>
        /// The stored console sessions that are not loaded.
        /// </summary>
        public Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions()
        {
            return Task.FromResult(GetAllStoredSessions().Where(s => s.CollectorMode == CollectorMode.Magneto && FindSessionById(s.SessionID) == null).ToArray());
        }

        public Task LoadSessionsForAdoption(IEnumerable<string> sessionIDs)
        {
            return Task.Run(() =>
            {
                foreach (string sessionID in sessionIDs)
                    LoadSession(sessionID);
            });
        }

        /// <summary>
        /// Pauses the traces this console runs on agents.
        /// </summary>
        public void StopRemoteGenerators()
        {
            foreach (CallSession collector in GetAllCollectors().Where(c => c.Mode == CollectorMode.Magneto))
                collector.Pause();
        }
    }
}
