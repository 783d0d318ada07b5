/*
 * Starts hub-backed agent sessions, exports a session's data as bytes, deletes sessions, fetches
 * and caches the cluster's sentinel list, and links a cloud agent configuration.
 * EnableMagHubSentinel runs one call at a time per session unique id. It checks the license and
 * hub client, creates a local session record, then sends a create request and waits for the hub's
 * reply. On success it wires a new ping session to that record and starts and registers it. On
 * refusal it reports through the backoff callback and throws. GetSentinels returns the sorted list
 * right away and saves a copy to client settings in the background.
 */
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.Licensing;
using Seldevel.Persistence;
using Seldevel.Utils;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Net;

using Nito.AsyncEx;

using Remoting;

using aka;
using Annotations;
using Caching;
using DeviceDiscovery;
using ErrorReporting;
using FileWatch;

namespace AlertClient
{
	using MSG = MagHubShared.Messaging.Messages.MagnetoMessages;
	using SMSG = MagHubShared.Messaging.Messages.SentinelMessages;

	public partial class CloudConnectHost : RemotableService, IPingServer,IPingServerSettings, IDisposable
	{
        #region IPingServer Members

        private async Task<string> EnableMagHubSentinel (long sessionID, string sessionUniqueId, string remoteHostname, string hostLabel, TimeSpan traceInterval, string configID, string targetCloudConnectAccountId, long sentinelId)
        {
			// Calls that share a session unique id get the same AsyncLock, so they run one after
			// another, while calls for other ids run in parallel.
			var asyncLock = _lockBySessionUniqueId.GetOrAdd(sessionUniqueId, sUI => new AsyncLock());
			using(await asyncLock.LockAsync()) {
				if (!LicenseProvider().IsCloudConnectEnabled())
					throw new Exception(Messages2.CloudConnectEnabledErrorText());

				if (hubService?.MagnetoClient == null)
					throw new Exception(Messages2.ClusterHasNotBeenSelectedPleaseSelectOneErrorText());

				var requestUniqueId = GuidExtensions.NewBase32Guid();

				// A zero interval means none was given and is replaced by the default. Anything
				// still below one second, such as 500 ms, is rejected.
				if(traceInterval == default(TimeSpan))
					traceInterval=GetDefaultTraceInterval();
				if (traceInterval < TimeSpan.FromSeconds(1))
					throw new CloudConnectException(Messages2.SubSecTraceIntervalsNotSupportedErrorText());

				var config = ApplicationSettings().GetServerConfiguration(configID);

				// TraceInterval rounds up to whole milliseconds, so 1500.4 ms is sent as 1501.
				var createNewSessionMsg = new MSG.CreateNewSessionMessage {
					SessionUniqueId = sessionUniqueId,
					SessionID = sessionID,
					SentinelID = sentinelId,
					RequestUniqueID = requestUniqueId,
					MagnetoUniqueID = hubService.MagnetoClient.MagnetoUniqueID,
					ConfigID = configID,
					ConfigJson = config.Serialize(),
					GenericPacketType = PacketGenInfoExtensions.GetGenericTypeNameById(HubConfiguration.PacketGenInfoList, config.Engine.PingTypeID),
					TargetDescription = remoteHostname,
					TraceInterval = (uint)Math.Ceiling(traceInterval.TotalMilliseconds),
					TargetCloudConnectAccountId  = targetCloudConnectAccountId	//base 32
				};

				// The session record is created before the request is sent, so it already exists
				// if the hub refuses or the request times out. Only the success path sets its
				// persistence mode.
				var mainServicesSessionManager = persistenceStore.CreateSessionWithOptions(createNewSessionMsg.SessionUniqueId, createNewSessionMsg.TargetDescription, createNewSessionMsg.MagnetoUniqueID, hostLabel, sentinelId, sessionID, CollectorMode.Magneto, false, false, sessionID);

				SMSG.CreateNewSessionResultMessage createNewSessionResultMsg;

				try {
					// The reply must arrive within 10 seconds and is matched on the session unique
					// id. The cancellation from that timeout becomes a TimeoutException below.
					var cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
					createNewSessionResultMsg = await hubService.MagnetoClient.SendMessageWithExpectedResponse<SMSG.CreateNewSessionResultMessage>(cancelToken, createNewSessionMsg, (msg) => msg.SessionUniqueID == sessionUniqueId, onlyClusterRoutable: true);
				} catch (OperationCanceledException ) {
					throw new TimeoutException(Messages2.SessionRequestcreateFailedErrorText());
				}

				if(createNewSessionResultMsg.Successful)
				{
					var newPingSession = StartNewPingSession(
						CollectorMode.Magneto,
						createNewSessionMsg.SessionUniqueId, sessionID, createNewSessionMsg.MagnetoUniqueID,
						createNewSessionResultMsg.SentinelUniqueID, createNewSessionMsg.SentinelID,
                        onMagnetoDisconnect: null
					);
                    // The persistence mode, controller and store are set before Start, so the
                    // session is fully wired when it begins running.
                    mainServicesSessionManager.SetPersistenceMode(SessionPersistenceMode.PersistLocally);
                    newPingSession.SetController(mainServicesSessionManager.GetController());
                    newPingSession.SetSessionPersistenceStore(mainServicesSessionManager);

                    // The target IP comes from the hub's reply. If it is not a valid address,
                    // Parse throws before the session is started or registered.
                    newPingSession.SetTargetDescription(remoteHostname, IPAddress.Parse(createNewSessionResultMsg.TargetIPAddress), createNewSessionResultMsg.TargetHostname);

					newPingSession.SetConfiguration(configID);

					var dynamicDnsMode = (DynamicDnsMode)ApplicationSettings().GetServerSettings().DynamicDnsSettings.UpdateMode;
					mainServicesSessionManager.SetDynamicDnsMode(dynamicDnsMode);

					newPingSession.Start();

					// The session is registered only after it has started, and its id is returned
					// to the caller.
					AddPingSession(newPingSession);

					return newPingSession.SessionID;
				}
				else {
					var args = new SessionRefusedArgs() {
						SentinelID = sentinelId, SessionID = createNewSessionResultMsg.SessionID,
						Reason = createNewSessionResultMsg.RefusedReason,
						Message = createNewSessionResultMsg.ErrorMessage,
						SessionLimit = createNewSessionResultMsg.SessionLimit
					};

					// For configuration errors, only the callback's message is reworded into
					// display text. The thrown exception still carries the hub's raw error
					// message.
					if (createNewSessionResultMsg.RefusedReason == SMSG.SessionRefusedReason.ConfigurationError) {
						args.Message = MagHubShared.ClientDisplayStringHelpers.AgentStartTraceError(createNewSessionResultMsg.ErrorMessage);
					}
#pragma warning disable CA1030 // Use events where appropriate
					// With no subscriber, the null-conditional call is skipped and the exception
					// is still thrown.
					backoff ? .Invoke(args);
#pragma warning restore CA1030 // Use events where appropriate

                    throw new CloudConnectException(createNewSessionResultMsg.ErrorMessage);
				}
			}
		}

        public async Task<byte[]> SavePP2(string sessionKey, DateTime startTime, DateTime endTime, int maxLength, LicenseStatusMode licenseMode)
        {
            // When the license mode does not allow export, the export key is cleared to an empty
            // string.
            var exportKey = Clock.GetExportKey();
            if (!LicenseModeHelper.AllowsExport(licenseMode)) {
                exportKey = string.Empty;
            }

            TimeRange timeRange = null;
            // A default start time means the whole session is exported, and endTime is then
            // ignored.
            if (startTime != default(DateTime)) {
                timeRange = new TimeRange();
                timeRange.SetStartTicks(startTime.Ticks);
                timeRange.SetEndTicks(endTime.Ticks);
            }

            var session = GetSession(sessionKey);

            try {
                // A maxLength of -1, or any value above MaxQueueBytes, is clamped to
                // MaxQueueBytes. Smaller values, including 0, pass through unchanged.
                if (maxLength == -1 || maxLength > MaxQueueBytes) {
                    maxLength = MaxQueueBytes;
                }

                using (var buffer = new MemoryStream()) {
                    // The export runs on a thread pool thread and writes into memory, so the whole
                    // result is held as one byte array.
                    await Task.Run(() => SessionExporter.Export(session, buffer, exportKey, Clock.GetNow(), Clock.GetZone().GetName(), Clock.GetZone().GetOffset(), maxLength, timeRange));
                    return buffer.ToArray();
                }
            } finally {
                // This cleanup runs even if the export throws: export files are cleared under a
                // lock on that collection, then the session is released. A GetSession failure
                // happens before the try, so it skips this block.
                lock (session.ExportFiles) {
                    session.ExportFiles.Clear();
                }
                errorHandling.Release(session);
            }
        }

        public async Task<string> DeleteSessionAsync(string sessionId)
        {
            // Runs the synchronous DeleteSession on a thread pool thread and passes its string
            // result through.
            return await Task.Run(() => DeleteSession(sessionId));
        }

        #endregion

        #region Monitor Server Message Handlers

        public async Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            var magnetoClient = hubService?.MagnetoClient;
            // With no hub client this returns null, not an empty list. CountSentinelsAsync turns
            // that into 0.
            if (magnetoClient == null)
                return null;
            var agents = await magnetoClient?.GetClusterSentinels();

            var agentCIs = agents?.Select(ClientSentinelInfo.FromSentinelInfo)?.ToList();

            if (agentCIs != null) {
                // The list is sorted by DisplayString, both for the caller and for the saved copy.
                agentCIs = agentCIs.OrderBy(_ci => _ci.DisplayString).ToList();

                // The settings save is not awaited. Its faults go to the connectionError callback,
                // and the caller never sees them.
                FileWatch.TaskHelper.OnFault(Task.Run(() => {
                    var cInfo = ApplicationSettings().GetMagHubClientSettings();

                    // Clearing, refilling and saving happen under a lock on the settings object,
                    // so overlapping refreshes cannot mix their entries.
                    lock (cInfo) {
                        cInfo.SentinelInfos.Clear();
                        cInfo.SentinelInfos.AddRange(agentCIs);
                        ApplicationSettings().SaveMagHubClientSettings(cInfo);
                    }
                }), ex => connectionError?.Invoke(ex));

                return agentCIs;
            }

            return agentCIs;
        }

        public async Task<int> CountSentinelsAsync()
        {
            // A null sentinel list counts as 0.
            return (await GetSentinels())?.Count() ?? 0;
        }

        #endregion

        #region Plugin specific tasks 

        public async Task EnableCloudConnectAgent (CloudConnectAgentConfig newTestConfiguration)
        {
            // If the link id matches the stored AgentLinkID, nothing is resolved, saved or
            // signalled.
            if (newTestConfiguration.ConfigLinkID != ApplicationSettings().GetServerSettings().CloudServerSettings.AgentLinkID) //don't do unnecessary reinit
            {
                try {
                    var configID = await EnsureHubService().GetAutoSentinelLinkFromConfig(newTestConfiguration);
                    if (String.IsNullOrEmpty(configID)) {
                        throw new Exception(Messages2.ConfigToSetWasNotFoundErrorText());
                    }
                    UseMagHubConfigUrl(configID, true);
                } catch (ConnectionException ex) {
                    // A ConnectionException is handled here and execution goes on to save the new
                    // name and link id. Any other exception, including the not-found case, leaves
                    // settings unchanged.
                    HandleConnectionException(ex);
                }

                // The settings are read again so this save includes any change UseMagHubConfigUrl
                // made.
                var settings = ApplicationSettings().GetServerSettings();
                var cloudSettings = settings.CloudServerSettings;

                cloudSettings.AgentName = newTestConfiguration.AgentName;
                cloudSettings.AgentLinkID = newTestConfiguration.ConfigLinkID;

                ApplicationSettings().SaveServerSettings(settings);

                // Subscribers are told the agent is enabled only after the settings are saved.
                pendingItem?.Invoke(new AgentEnablementChangedArgs() { Enabled = true });
            }
        }
        #endregion
    }
}
