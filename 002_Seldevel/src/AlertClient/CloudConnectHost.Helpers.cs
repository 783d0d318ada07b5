/*
 * Helper members for a host that tracks collector sessions and relays host events to delegate
 * fields; most relays use a null check, so nothing is raised when no handler is set. Two
 * background loops drain shared queues. RunCollectionLoop wakes on collectionSignal, pops
 * pendingCollections entries under a lock, and asks each collector's reporting module to report
 * data up to an end time. RunBatchFlushLoop waits for batch-complete args, pauses briefly so more
 * can gather, then hands them to errorHandlers as one batch. RemoveCollector takes a collector out
 * of both collectorsByCollectorId and collectorsBySessionId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using aka;
using Caching;
using DeviceDiscovery;
using FileWatch;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;

namespace AlertClient
{
    public partial class CloudConnectHost : RemotableService, IPingServer, IPingServerSettings, IDisposable
    {
        // The packet types the licence mode covers (a package's, with no mode of its own, came by the licence already).
        public List<IPacketGenInfo> PacketGenerators() => HubConfiguration.PacketGenInfoList
            .Where(p => p.RequiredLicenseMode == LicenseStatusMode.Unknown || IcmpSockets.LicenseRecord.Entitles(licenseStatusSource(), p.RequiredLicenseMode))
            .Select(p => (IPacketGenInfo)p).ToList();

        public List<INetworkInterfaceData> NetworkInterfaces()
        {
            // The list starts with a new NetworkInterfaceData ahead of the discovered local
            // interfaces, so it holds at least one entry even when discovery finds none; the
            // callback passed to FindLocalInterfaces discards whatever it is given.
            var result = new List<INetworkInterfaceData> { new NetworkInterfaceData() };
            result.AddRange(NetworkHub.FindLocalInterfaces(e => { }));
            return result;
        }

        /// <summary>
        /// Pass in the raw JSON for the ServerConfig, and it assigns it to the proper global setting object.
        /// </summary>
        public void ReceiveServerConfiguration(string json)
        {
            ApplicationSettings().ReceiveServerConfig(json);
        }

        public void OnAlertActionRaised(IClientAlertActionEventArgs args) => alertActionRaised?.Invoke(args);

        public void OnAlertActionHandled(IClientAlertActionEventArgs args) => alertActionHandled?.Invoke(args);

        private void ReportError(Exception ex)
        {
            RaiseException(ex);
        }

        private LicenseStatusMode GetLicenseStatus() => LicenseStatus.Invoke();

        private CallSession[] GetAllCollectors()
        {
            // Active collectors come first, then pending ones; ToArray copies them, so later
            // changes to either dictionary do not alter the returned array.
            return collectorsByCollectorId.Values.Concat(pendingCollectors.Values).ToArray();
        }

        private void RemoveCollector(CallSession collector, bool closeDatabasePersistence)
        {
            // The log entry, including the current stack trace, is written only when the removal
            // does not close persistence.
            if (!closeDatabasePersistence)
            {
                logMessage?.Invoke(string.Format(Messages2.CollectorRemovedByManagementUi(), collector.SessionID, collector.PersistenceInterface.GetSessionName(), Environment.StackTrace));
            }

            // Persistence is paused, not closed, before the collector leaves both lookup maps;
            // TryRemove skips an entry that is already gone, so removing the same collector twice
            // does no harm.
            collector.PersistenceInterface?.Pause();

            collectorsByCollectorId.TryRemove(collector.CollectorID, out _);
            collectorsBySessionId.TryRemove(collector.SessionID, out _);
        }

        private ICloudConnectSessionInfo GetSessionInfo(CallSession collector)
        {
            // Only the end of the stored time range is kept and passed on, so the session info
            // reflects how far this session's data reaches.
            persistenceStore.GetSessionTimeRange(out _, out var end, collector.SessionID);
            return collector.GetCloudConnectSessionInfo(end);
        }

        private bool IsSnapshotUnused(ISessionSnapshot snapshot)
        {
            // A snapshot counts as unused when no active collector reports it as already existing
            // ad hoc; pending collectors are not consulted.
            return !collectorsByCollectorId.Values.Any(c => c.CheckForAdHocAlreadyExists(snapshot));
        }

        private void ReportFailure(Exception ex)
        {
            RaiseException(ex);
        }

        private bool IsCurrentSquad(ISquad squad)
        {
            return squad.Guid == currentSquad?.Guid;
        }

        private void OnUnhandledError(Exception ex)
        {
            timeoutHandlers?.Invoke(ex);
        }

        private void OnConnectionError(Exception ex)
        {
            connectionError?.Invoke(ex);
        }

        private void OnClientConnectionChanged(IMagnetoClientConnectionChangedArgs args)
        {
            clientConnectionChanged?.Invoke(args);
        }

        private void OnSupportTicketReceived(SentinelSupportTicketMessage sentinelCaseAdded)
        {
            // Every field of the ticket comes from fixed messages except the name, which appends
            // the hub's Sentinel ID; nothing is read from the incoming message.
            supportTicketSent?.Invoke(
                new SendSupportTicketArgs
                {
                    Source = Messages2.SentinelSupportSource(),
                    ProblemStatement = Messages2.SentinelSupportProblemStatement(),
                    Name = Messages2.SentinelSupportNamePrefix() + hubService.SentinelClient.SentinelUniqueID,
                    Email = Messages2.SentinelSupportEmail(),
                }
            );
        }

        private void OnSessionReset()
        {
            pongHandlers?.Invoke();
        }

        private void OnMagnetoConnected()
        {
            connectHandlers?.Invoke(new MagnetoConnectionChangedArgs { Connected = true });
        }

        private void ApplyMagHubConfigUrl(string url)
        {
            UseMagHubConfigUrl(url, false);
        }

        private CallSession FindCollectorBySentinelId(long sentinelID)
        {
            // This gives the first matching collector, or null when none matches, because the
            // default key/value pair carries a null Value.
            return collectorsByCollectorId.FirstOrDefault(c => c.Value.HubSentinelID == sentinelID).Value;
        }

        private void RunCollectionLoop()
        {
            // The thread is named once for logging, and the outer loop never exits.
            Logger.SetThreadIdentity(Messages2.ReportQueueThreadName());

            while (true)
            {
                // Wait for a signal that something is queued.
                collectionSignal.WaitOne();

                // The inner loop drains every queued item per wake-up, so several enqueues behind
                // one signal are all handled.
                while (true)
                {
                    // Pop from the queue, looping until empty.

                    (CallSession collector, DateTime? fromTime, DateTime? toTime) data = (null, null, null);

                    // The lock covers only the pop, so producers can keep adding entries while a
                    // report runs outside it.
                    lock (pendingCollections)
                    {
                        // Nothing left, wait for the next signal.
                        if (pendingCollections.Count == 0)
                        {
                            break;
                        }

                        // Get and remove first element
                        var item = pendingCollections[0];
                        data.collector = item.Item1;
                        data.fromTime = item.Item2;
                        data.toTime = item.Item3;

                        pendingCollections.RemoveAt(0);
                    }

                    try
                    {
                        DateTime toTime;
                        // With no end time queued, the collector's data end is used, or the local
                        // time now when the collector has no temporal range; for example, data
                        // ending at 10:05 is reported through 10:05.
                        if (!data.toTime.HasValue)
                        {
                            var dataTemporals = data.collector.GetDataTemporals();
                            toTime = dataTemporals?.End ?? DateTime.Now;
                        }
                        else
                        {
                            toTime = data.toTime.Value;
                        }

                        data.collector?.ReportingModule.ReportData(data.collector.SessionID, toTime, data.collector.ApplicationSettings.AggregationBucketSize, data.collector.GetPersistenceMode(), data.collector.Mode, CreateCollectorSnapshotFunc(data.collector));
                    }
                    catch (Exception ex)
                    {
                        // A failed report goes to timeoutHandlers and stops the inner loop, so
                        // items still queued wait for the next signal.
                        timeoutHandlers?.Invoke(ex);
                        break;
                    }
                }
            }
        }

        private async Task RunBatchFlushLoop()
        {
            while (!shutdownToken.IsCancellationRequested)
            {
                try
                {
                    bool hasQueued = false;
                    // The signal is reset before the queue is checked, so anything enqueued after
                    // the check sets it again and ends the wait.
                    batchCompleteSignal.Reset();
                    IBatchTraceCompleteArgs[] batch;

                    lock (batchCompleteQueue)
                    {
                        hasQueued = batchCompleteQueue.Count > 0;
                    }

                    if (!hasQueued)
                    {
                        await batchCompleteSignal.WaitAsync();
                    }

                    // The 250 ms pause lets further completions arrive, so they are delivered
                    // together in one batch.
                    await Task.Delay(250);

                    lock (batchCompleteQueue)
                    {
                        // Copying and clearing under one lock ensures that no entry is delivered
                        // twice or lost between the two steps.
                        batch = batchCompleteQueue.ToArray();
                        batchCompleteQueue.Clear();
                    }

                    if (batch.Length != 0)
                    {
                        errorHandlers?.Invoke(batch);
                    }
                }
                catch (Exception ex)
                {
                    // Errors go to OnBatchFlushError and the loop carries on until shutdown is
                    // requested.
                    OnBatchFlushError(ex);
                }
            }
        }

        public async Task ActivateMagnetoAsync(string activationQuery)
        {
            // The current server settings are saved back before the query is parsed.
            var serverSettings = ApplicationSettings().GetServerSettings();
            ApplicationSettings().SaveServerSettings(serverSettings);

            var query = QueryParser.Parse(activationQuery);
            // The activation key is required; the user parameter is optional, and without it the
            // name falls back to the licence's user name and then to Clock's user name.
            if (!query.AllKeys.Contains(Messages2.ActivationKeyParameter()))
            {
                throw new Exception(Messages2.ActivationKeyMissing());
            }

            string userName;
            if (query.AllKeys.Contains(Messages2.UserParameter()))
            {
                userName = query[Messages2.UserParameter()];
            }
            else
            {
                userName = LicenseProvider.Invoke()?.Username ?? Clock.GetUserName();
            }

            var activated = await EnsureHubService().ActivateMagneto(query[Messages2.ActivationKeyParameter()], userName, Clock.GetMachineId());
            // Listeners on channelSetup hear of the change only when activation reports success.
            if (activated)
            {
                channelSetup?.Invoke(new CloudConnectStatusChangedArgs { Enabled = true });
            }
        }

        public async Task<ICollector> GetCollectorByIDAsync(string collectorID)
        {
            // No await occurs here, so the returned task is already complete, or faulted when the
            // ID is unknown.
            var collector = FindCollector(collectorID);
            if (collector == null)
            {
                throw new InvalidOperationException(Messages2.CollectorNotFoundPrefix() + collectorID + Messages2.CollectorNotFoundSuffix());
            }

            return collector;
        }
    }
}
