/*
 * Implements the target and summary operations of the web data service for a self-hosted ping
 * server. Most methods parse an incoming web ID with ParsedSessionId, look up the matching
 * collector, then call one action on it: close, pause, start, set the trace interval or assign a
 * configuration. GetSummaries builds the summary list for the current user and limits it to one
 * summary when a live-share link applies. The file methods export a collector's data as bytes and
 * load bytes back as a new collector, optionally attaching it to a summary.
 */
using AddressChecks;
using SharedWebAPI.Models;
using Strings;
using Targets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Licensing;
using Seldevel.Utils;

namespace SelfHostedWebAPI.Services {
    public partial class SelfHostedDataService : SharedWebAPI.Services.IWebDataService {
        /// <summary>
        /// Removes the hosts from an existing summary. Fails if no configuration ID is given.
        /// </summary>
        public async Task RemoveTargetFromSummary(string summaryId, string hostQuery) {
            // hostQuery is parsed as a session ID. Its ID selects the collector, and its optional
            // config ID selects which host entry is removed.
            var collectorId = ParsedSessionId.Parse(hostQuery);

            var collector = await GetCollector(collectorId.GetId());

            // The summary is looked up before the config ID is checked, so a missing config ID
            // only throws after both lookups have run.
            var pingServerSummary = GetPingServerSummary(summaryId);
            if (collectorId.GetConfigId() != null)
                pingServerSummary.RemoveHost(collector.CollectorID, collectorId.GetConfigId().Value);
            else
                throw new Exception(StringDecoder.GetString117());
        }
        public async Task CloseSession(string webId) {
            var guid = ParsedSessionId.Parse(webId);

            // This lookup goes through the hosting service directly, and Close(false) is called on
            // whatever it returns.
            var session = await _selfHostedPingServerService.GetCollectorBySessionID(guid.GetId());
            session.Close(false);
        }
        public async Task SetTargetTraceInterval(string webId, TimeSpan newTraceInterval) {
            var collectorId = ParsedSessionId.Parse(webId);
            var target = await GetCollector(collectorId.GetId());
            target.SetTraceInterval(newTraceInterval);
        }
        public async Task AssignConfigToTarget(string webId, string configId) {
            var collectorId = ParsedSessionId.Parse(webId);
            var target = await GetCollector(collectorId.GetId());
            target.SetConfiguration(configId);
        }

        public async Task<List<SummaryDTO>> GetSummaries() {
            var canEdit = _selfHostedPingServerService.GetLicense().EffectiveMode == LicenseStatusMode.Professional;

            var identity = _httpContextAccessor.HttpContext.User.Identity;
            string summaryFilter = null;
            // Applies only when the request was authenticated with the scheme from GetString000
            // and a live-share handler is registered. A missing cookie link then throws. The
            // link's SummaryID has the prefix from GetString028 swapped out before base32
            // decoding, matching the prefix added to UniqueID below.
            if (identity.AuthenticationType == StringDecoder.GetString000()) {
                if (_liveShareAuthHandler != null) {
                    var link = await _liveShareAuthHandler.GetCookieLiveShareLinkAsync();
                    if (link == null)
                        throw new Exception(StringDecoder.GetString118());
                    summaryFilter = IdCodec.FromBase32(link.SummaryID.Replace(StringDecoder.GetString028(), StringDecoder.GetString005()));
                }
            }

            // With no current-user service, both edit flags end up false, so no returned summary
            // is marked editable.
            bool canEditAllTargets;
            if (_currentUserService != null) {
                canEditAllTargets = await _currentUserService.HasTargetManagement();
            } else
                canEditAllTargets = false;

            if (_currentUserService != null) {
                canEdit = await _currentUserService.HasSummaryManagementClaim();
            } else
                canEdit = false;

            // Sorting descending on IsAllTargets puts the all-targets summary first. Summaries
            // with a null name sort under a fixed fallback string. Editable takes the
            // target-management flag for the all-targets summary and the summary-management flag
            // for the rest. A null Hosts gives a count of 0.
            return
                _selfHostedPingServerService
                    .GetAllSummaryDetails()
                    .Where(s => string.IsNullOrEmpty(summaryFilter) || summaryFilter == s.UniqueID)
                    .OrderByDescending(s => s.IsAllTargets)
                    .ThenBy(s => s.Name ?? StringDecoder.GetString086())
                    .Select(s => new SummaryDTO {
                        UniqueID = StringDecoder.GetString028() + IdCodec.ToBase32(s.UniqueID),
                        Name = s.Name,
                        CanClose = s.Deletable,
                        TargetCount = s.Hosts?.Count() ?? 0,
                        IsAllTargets = s.IsAllTargets,
                        CanChangeTargets = !s.IsAllTargets,
                        Editable = s.IsAllTargets ? canEditAllTargets : canEdit
                    })
                    .ToList();
        }
        public async Task PauseMeasurements(string webId) {
            // A null or empty webId returns without doing anything, while ResumeMeasurements
            // passes any input straight to Parse.
            if (string.IsNullOrEmpty(webId))
                return;

            var sessionId = ParsedSessionId.Parse(webId);

            var collector = await GetCollectorBySessionId(sessionId.GetId());
            // When no collector matches the session, this throws with the raw webId placed between
            // two fixed strings.
            if (collector == null)
                throw new Exception(StringDecoder.GetString119() + webId + StringDecoder.GetString091());

            collector.Pause();
        }
        public async Task ResumeMeasurements(string webId) {
            var sessionId = ParsedSessionId.Parse(webId);

            var collector = await GetCollectorBySessionId(sessionId.GetId());
            if (collector == null)
                throw new Exception(StringDecoder.GetString119() + webId + StringDecoder.GetString091());

            collector.Start();
        }
        public async Task<(string HostID, byte[] Content)> CloseSessionAndReturnPingtreeBytes(string sessionID, DateTime beginRange, DateTime endRange, int MaxSampleCount) {
            var session = ParsedSessionId.Parse(sessionID);
            var collector = await GetCollectorBySessionId(session.GetId());
            // The export passes the range and sample cap straight through and uses the license's
            // Mode. Note that GetSummaries reads EffectiveMode instead.
            var bytes = await _selfHostedPingServerService.GetPingServer().SavePP2(collector.CollectorID, beginRange, endRange, MaxSampleCount, _selfHostedPingServerService.GetLicense().Mode);
            return (collector.TargetHost.PreferredName, bytes);
        }

        public async Task<string> ConvertFileIntoSummary(string summaryId, byte[] fileBytes) {
            // A blank summaryId, or one equal to the sentinel from GetString120, means no summary.
            // Any other ID that doesn't resolve throws.
            var summary = string.IsNullOrWhiteSpace(summaryId) || summaryId == StringDecoder.GetString120() ? null : await _selfHostedPingServerService.GetSummary(summaryId) ?? throw new Exception(StringDecoder.GetString121() + summaryId + StringDecoder.GetString122());
            // A new GUID in base32 is the identifier handed to LoadPP2, and it is also what gets
            // returned to the caller.
            var id = GuidExtensions.ToBase32(Guid.NewGuid());
            var handle = _selfHostedPingServerService.GetPingServer().LoadPP2(fileBytes, null, -1, false, id, null, false, 0L);
            var collector = await _selfHostedPingServerService.GetPingServer().GetCollectorByIDAsync(handle);
            var hostId = collector.TargetHost.HostID;
            // With a summary, the loaded collector's handle and host ID are added to it and only
            // the new ID is returned. Without one, the ID and host ID are formatted together into
            // a single string.
            if (summary != null) {
                await summary.AddHost(handle, hostId);
                return id;
            } else {
                return string.Format(StringDecoder.GetString123(), id, hostId);
            }
        }
    }
}
