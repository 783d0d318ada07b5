/*
 * Creates, restarts and looks up trace collectors through the self-hosted ping server service, and
 * links them to summaries or sets per-host values. A session ID string is split on one separator:
 * its first part names the collector and its second part, when used, is a numeric host ID. A
 * restart reads the old collector's settings, closes it and passes those settings back into
 * CreateCollector, so restarted sessions take the same creation path as new ones. Permission
 * checks fall back to Edit when the user services are absent.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using SharedWebAPI.Services;
using Targets;
using AddressChecks;
using Strings;

namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        public async Task<ICollector> CreateCollector(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode)
        {
            var targetInfo = Caching.TargetResolver.A(targetName, false);
            var targetIP = await Events.AddressResolver.ResolveAsync(_resolver, targetInfo);
            // A loopback address is kept only for a positive agent ID or a sidekick target;
            // otherwise the server's public IP is tried, and if that is also loopback, creation
            // fails with an exception.
            if (IPAddressChecks.IsLoopback(targetIP) && !((agentId.HasValue && agentId.Value > 0) || FensaNiaShared.SidekickSpecialNameLookupOptions.IsSidekickTarget(targetName)))
            {
                targetIP = await HostResolver.GetServerPublicIP(_resolver, targetInfo);
                if (IPAddressChecks.IsLoopback(targetIP))
                {
                    throw new Exception(StringDecoder.GetString097() + targetName + StringDecoder.GetString098());
                }
            }

            // With no interval given, the default is 2500 ms; for example, 1000 gives a one-second
            // TimeSpan.
            var late = traceInterval.HasValue ? TimeSpan.FromMilliseconds(traceInterval.Value) : TimeSpan.FromMilliseconds(2500);
            var collector = await CreateCollector(targetName, targetIP, targetInfo, configId, late, agentId);

            // The persistence mode is set only when supplied, so a null leaves whatever the new
            // collector already has.
            if (persistenceMode.HasValue)
            {
                var mode = (SessionPersistenceMode)persistenceMode.Value;
                await collector.SetPersistenceMode(mode);
            }

            return collector;
        }

        async Task<ICollector> CreateCollector(string targetName, IPAddress targetIP, Caching.TargetResolver targetInfo, string configId, TimeSpan traceIntervalTimeSpan, long? agentId)
        {
            // The service returns only a trace ID, so the collector is fetched by that ID
            // afterwards, and a missing collector throws.
            var traceId = await _selfHostedPingServerService.CreateNewTraceAsync(targetInfo.F(), targetIP, targetInfo.b(), configId, traceIntervalTimeSpan, null, true);
            var collector = await _selfHostedPingServerService.GetCollectorByIDAsync(traceId);
            if (collector == null)
                throw new Exception(StringDecoder.GetString099() + traceId);
            return collector;
        }

        public async Task<string> ResetAndRestart(string sessionId)
        {
            // StringSplitOptions.None keeps empty segments, so the first element is always the
            // collector part, even for an input with no separator.
            var idParts = sessionId.Split(new[] { StringDecoder.GetString043() }, StringSplitOptions.None);
            var collector = await ResetAndRestart(idParts);
            return collector.SessionID + StringDecoder.GetString100();
        }

        /// <summary>
        /// Every setting is read before Close, and the replacement is built from them; the interval
        /// makes a round trip through milliseconds, and the caller receives the new collector, not
        /// the closed one.
        /// </summary>
        async Task<ICollector> ResetAndRestart(string[] idParts)
        {
            var collector = await GetCollector(idParts.First());
            var config = await collector.GetConfigurationIDAsync();
            var traceInterval = await collector.GetTraceIntervalAsync();
            var target = collector.GetOriginalTargetWithAlias();
            var persistenceMode = await collector.GetPersistenceModeAsync();
            var agentId = collector.HubSentinelID;

            collector.Close(false);

            return await CreateCollector(target, config, traceInterval.TotalMilliseconds, agentId, (byte)persistenceMode);
        }

        public async Task<ICollector> GetCollectorBySessionID(string sessionID)
        {
            var collector = await _selfHostedPingServerService.GetCollectorBySessionID(sessionID);
            if (collector == null)
                throw new Exception(StringDecoder.GetString102() + sessionID + StringDecoder.GetString091());
            return collector;
        }

        public async Task SetCustomValue(string ID, string key, string value)
        {
            if (ID.StartsWith(StringDecoder.GetString028(), StringComparison.OrdinalIgnoreCase)) throw new Exception(StringDecoder.GetString093());
            // Unlike the other splits, this one drops empty segments, so it needs at least two
            // non-empty parts: the collector part and then the host ID.
            var keygen = ID.Split(new[] { StringDecoder.GetString043() }, StringSplitOptions.RemoveEmptyEntries);
            if (keygen.Length < 2) throw new Exception(StringDecoder.GetString094());
            var collector = await GetCollector(keygen.First());
            var controller = collector as ICollector;
            if (!int.TryParse(keygen[1], out var hostID)) throw new Exception(StringDecoder.GetString095());
            // One reserved key renames the host; every other key is stored as a custom value for
            // that host.
            if (key == StringDecoder.GetString096())
                controller.RenameHost(hostID, value);
            else
                controller.SetCustomValue(hostID, key, value);
        }

        public async Task ResetSummarySessions(string summaryId, string[] sessionIds)
        {
            var summary = GetPingServerSummary(summaryId);
            // Sessions restart one at a time; an exception stops the loop, and sessions already
            // restarted stay restarted.
            foreach (var sessionId in sessionIds)
            {
                var collector = await ResetAndRestart(sessionId.Split(new[] { StringDecoder.GetString043() }, StringSplitOptions.None));
                // Summaries that cover all targets need no explicit host list.
                if (!summary.IsAllTargets)
                    summary.AddHost(collector.CollectorID, collector.TargetHost.HostID);
            }
        }

        public async Task AddSummaryHost(string summaryId, string sessionId)
        {
            var summary = GetPingServerSummary(summaryId);
            if (summary.IsAllTargets)
                return;
            var sessionParts = sessionId.Split(new[] { StringDecoder.GetString043() }, StringSplitOptions.None);
            var collector = await GetCollector(sessionParts.First());
            // A missing second part falls back to a decoded default, and int.Parse throws if the
            // part is not numeric.
            summary.AddHost(collector.CollectorID, int.Parse(sessionParts.ElementAtOrDefault(1) ?? StringDecoder.GetString101()));
        }

        protected async Task<UserPermissionType> GetUserPermission()
        {
            // Edit is returned when there is no user manager, no current-user service or target
            // management rights; only the remaining case is ViewOnly.
            if (_userManager == null)
                return UserPermissionType.Edit;
            if (_currentUserService == null || await _currentUserService.HasTargetManagement())
                return UserPermissionType.Edit;
            return UserPermissionType.ViewOnly;
        }
    }
}
