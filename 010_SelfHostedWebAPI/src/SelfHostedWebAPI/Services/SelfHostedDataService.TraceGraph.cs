/*
 * Builds trace-graph rows for a grid named by a summary ID, a sentinel ID, a target session ID, or
 * a live-share link that resolves to one of these. GetTraceGraphProperties first resolves the ID
 * into a summary, an agent or a collector. A single request with no ID is then expanded into many
 * requests, and each request becomes one row built from its collector's host stats. Grid details
 * and display thresholds from the matching configuration are attached last. RouteTraceResume and
 * ReResolveDnsName act on collectors named by serialized session or row IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AddressChecks;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using SharedWebAPI;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using Targets;
using Utils;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace SelfHostedWebAPI.Services
{
		public partial class SelfHostedDataService : IWebDataService
    {

        /// <summary>
        /// Returns an empty DTO when a live share or agent is not found, but throws when a summary
        /// or target is not found.
        /// </summary>
        public async Task<TraceGraphRowsDTO> GetTraceGraphProperties(string[] columnNames, ListType listType, string uniqueID, params IRowUpdateRequest[] requests)
        {
            SentinelDTO[] agents = await GetAgentsListWithDetails();

            ISummary summary = null;
            ICollector? target = null;
            SentinelDTO? agent = null;

            string? snapID = null;
            // Differs from listType only after a live-share ID is resolved, which later decides
            // whether the snapshot JSON is copied into the details.
            var currentListType = listType;
			
			// Check if this is a live-share link request
			if (listType == ListType.LiveShare && _context is not null) 
			{
                // A live-share ID must be "shareId/password"; any other shape skips resolution,
                // and the ID then falls through to the target branch below.
                var parts = uniqueID.Split('/');
                if (parts.Length == 2) 
				{
                    var (liveShareID, liveSharePW) = (parts[0], parts[1]);
					var liveShare = await _context.LiveShareLinks
						.FirstOrDefaultAsync(m => m.ShareId == liveShareID && m.SecurePW == liveSharePW);
                    if (liveShare is null)
                        return new TraceGraphRowsDTO();

                    uniqueID = liveShare.SummaryID;
                    snapID = liveShare.DisplaySnapshotJson;

                    // Summary-kind IDs open a summary grid and other parsed kinds must match a
                    // known agent; an ID that does not parse is treated as a target session.
                    if (ParsedSummaryIds.TryParse(liveShare.SummaryID, out var parsedId)) {
                        if (parsedId.Kind == IdKind.Summary)
                            currentListType = ListType.Summary;
                        else
                        {
                            agent = agents.FirstOrDefault(a => a.UniqueID == parsedId);
                            if (agent is null)
                                return new TraceGraphRowsDTO();

                            currentListType = ListType.Sentinel;
                        }
                    } else
                        currentListType = ListType.Target;
                }
            }

			if (currentListType == ListType.Summary)
			{
				// Drops the first four characters of the ID and decodes the rest as base32 to get
				// the summary's numeric ID.
				var summaryID = IdCodec.FromBase32(uniqueID.Remove(0, 4));

				summary = _selfHostedPingServerService.FindSummaryByUniqueID(summaryID);
				if (summary is null)
					throw new Exception($"Summary Grid '{uniqueID}' not found");
			} 
			else if (currentListType == ListType.Sentinel) 
			{
                var webSummaryId = ParsedSummaryIds.Parse(uniqueID);
                agent = agents.FirstOrDefault(a => a.UniqueID == webSummaryId);
                if (agent is null)
					return new TraceGraphRowsDTO();
			} 
			else 
			{
				// Only the text before the first row separator is the session ID, and uniqueID is
				// replaced by the collector's own SessionID for the column lookup and result.
				string[] tmp = uniqueID.Split(new string[] { IDUtils.RowIdSeperator }, StringSplitOptions.RemoveEmptyEntries);
				target = await _selfHostedPingServerService.GetCollectorBySessionID(tmp.First());
                if (target is null)
					throw new Exception($"Target Grid '{uniqueID}' not found");
                uniqueID = target.SessionID;
			}

			// A single request with an empty ID asks for the whole grid over its time range, so it
			// is expanded into one request per summary host, stored session or route host.
			if (requests.Length == 1 && string.IsNullOrEmpty(requests[0].ID))
			{
				var start = requests[0].Start.ToUniversalTime();
                var end = requests[0].End.ToUniversalTime();

                if (currentListType == ListType.Summary) 
				{
					requests = summary!.Hosts.Select(x => new IRowUpdateRequest { ID = new ParsedSessionId(_selfHostedPingServerService.GetCollectorByID(x.CollectorID).SessionID, x.HostID).Serialize(), Start = start, End = end }).ToArray();
				} 
				else if (currentListType == ListType.Sentinel) 
				{
                    // Keeps only stored sessions that lie entirely inside the requested range.
                    var sessionSnapshots = (await _selfHostedPingServerService.GetAllStoredSessions()).Where(cs =>
                        cs.StartTime >= start && cs.EndTime <= end);

					requests = sessionSnapshots.Select(s => new IRowUpdateRequest { ID = s.SessionID, Start = start, End = end }).ToArray();
				} 
				else
				{
					// Route hosts are read from stats for the single instant at end; when stats is
					// null, no requests are made and no rows are returned.
					var stats = target!.GetTraceStats(end, end, null);
					var ints = stats?.RouteHosts ?? new int[0];
                    requests = ints.Select(id => new IRowUpdateRequest { ID = new ParsedSessionId(target.SessionID, id).Serialize(), Start = start, End = end }).ToArray();
                }
			}

			var rows = new List<TraceGraphRowDTO>(requests.Length);

			var allDefs = _selfHostedPingServerService.GetStatDefs();

			// Every kind other than Summary, including Sentinel, takes the target column
			// definitions for uniqueID.
			var tmpDefs = currentListType == ListType.Summary
				? _selfHostedPingServerService.GetSummaryColDefs(uniqueID) 
				: _selfHostedPingServerService.GetTargetColDefs(uniqueID);

			List<ColumnDef> columnDefs = tmpDefs.ToList();		

			// An empty columnNames array keeps all columns; otherwise only columns with matching
			// names remain.
			if (columnNames.Any())
				columnDefs = columnDefs.Where(c => columnNames.Contains(c.Name)).ToList<ColumnDef>();

			for (int i = 0; i < requests.Length; i++) {
				var request = requests[i];

				// A row ID is "session{separator}host", and a missing host part defaults to host
				// 1; for example "abc{separator}3" gives session abc and host 3.
				var shortId = request.ID.Split(new string[] { IDUtils.RowIdSeperator }, StringSplitOptions.RemoveEmptyEntries);
				var first = shortId.First();
				var hostID = 1;
				if (shortId.Length > 1) {
					hostID = int.Parse(shortId.Last());
				}

				var resolvedCollector = await _selfHostedPingServerService.GetCollectorBySessionID(first);

				// When the collector or host is missing, the row is skipped without an error.
				var host = resolvedCollector?.GetHosts(new[] { hostID }).FirstOrDefault();
				if (host != null) 
				{
					// An exception here drops only this row, so Rows can be shorter than requests.
					try {
                        var stats = resolvedCollector!.GetTraceStatsByHostIDs(new[] { host.HostID }, request.Start.ToUniversalTime(), request.End.ToUniversalTime(), allDefs.GetDefinitionNames());
                        stats.SetStatDefs(allDefs);

                        // The row index i + 1 is passed only when the caller's original listType
                        // is Target; every other case, including a live share resolved to a
                        // target, passes 0.
                        var sessionSnapshot = resolvedCollector!.CreateSessionSnapshot(host, listType == ListType.Target ? i + 1 : 0, stats.Stats[0]);

						var row = sessionSnapshot.CreateRowDTO(columnDefs);

						// Permission is fetched again for each row added.
						row.Editable = await GetUserPermission() == UserPermissionType.Edit;

						row.Start = request.Start;
						row.End = request.End;

						row.TraceStart = resolvedCollector.GetDataTemporals().Start;
						row.TraceEnd = resolvedCollector.GetDataTemporals().End;
						row.TraceInterval = resolvedCollector.GetTraceInterval().TotalSeconds;

						row.IsRunning = resolvedCollector.GetStatus() == CollectorStatus.Running;
						row.SentinelId = resolvedCollector.SentinelID;

						rows.Add(row);
					} catch (Exception) {
					}
				}
			}


			var result = new TraceGraphRowsDTO() {
				Rows = rows.ToArray()

			};

			if (currentListType == ListType.Summary) {
				// Details are editable when no current-user service exists or the user has target
				// management.
				result.Details = new SummaryDetailsDTO() {
					SummaryName = summary.Name,
					CanClose = !summary.IsAllTargets,
					IsAllTargets = summary.IsAllTargets,
					HostCount = summary.Hosts.Count,

					ConfigurationID = summary.ConfigurationID,
					ListType = ListType.Summary,
					Editable = _currentUserService is null || await _currentUserService.HasTargetManagement(),
				};

				// Rebuilds the ID in its prefixed base32 form from the summary's numeric ID.
				result.UniqueID = IDUtils.SummaryPrefix + IdCodec.ToBase32(summary.UniqueID);
			}
			else if (currentListType == ListType.Sentinel) 
			{
				result.UniqueID = new ParsedSummaryIds(agent!.UniqueID, IdKind.Sentinel).Serialize();

                // HostCount is the number of requests after any expansion, not the number of rows
                // built.
                var summaryDto = new SummaryDetailsDTO {
                    SummaryName = agent.Name,
                    CanClose = false,
                    ConfigurationID = GetDefaultConfigID(),
                    HostCount = requests.Length,
                    IsAllTargets = false,
                    ListType = ListType.Sentinel,
                    Editable = false
                };
                result.Details = summaryDto;
			} 
			else if (currentListType == ListType.Target) 
			{
				var x = target!.GetGridDetails();
				x.ListType = ListType.Target;

				x.Editable = await GetUserPermission() == UserPermissionType.Edit;

				result.Details = x;
				result.UniqueID = uniqueID;
			}

			// The snapshot JSON from the share link is copied only when a live-share ID was
			// resolved to another kind.
			if (listType != currentListType) {
				result.Details.DisplaySnapshotJson = snapID;
			}

			// Warning, critical and scale values come from the configuration named in the details
			// chosen above.
			var currentSettings = _selfHostedPingServerService.GetCurrentDisplaySettings(result.Details.ConfigurationID);
			result.WarningSpeed = currentSettings.LatencyLevelWarn;
			result.BadSpeed = currentSettings.LatencyLevelCritical;
			result.GraphScale = currentSettings.ScaleSampleTimesMS;

			return result;
		}

        /// <summary>
        /// For each serialized session ID, calls AdjustRoute with the negation of
        /// IsTracingToFullRoute, so each call switches the collector's current route setting.
        /// </summary>
        public async Task RouteTraceResume(params string[] ids)
        {
            foreach (var id in ids.Select(ParsedSessionId.Parse))
            {
                var collector = await GetCollectorBySessionId(id.GetId());
                collector.AdjustRoute(!collector.IsTracingToFullRoute());
            }
        }

        /// <summary>
        /// ID must be "session{separator}hostId". Summary-prefixed IDs (any case), IDs with fewer
        /// than two parts and a non-numeric host part are rejected. The collector is looked up
        /// before the host ID is parsed.
        /// </summary>
        public async Task ReResolveDnsName(string ID)
        {
            if (ID.StartsWith(IDUtils.SummaryPrefix, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Invalid column requested");

            string[] tmp = ID.Split(new string[] { IDUtils.RowIdSeperator }, StringSplitOptions.RemoveEmptyEntries);

            if (tmp.Length < 2)
                throw new Exception("Invalid column requested");

            var collector = await GetCollector(tmp.First());

            if (!Int32.TryParse(tmp[1], out var hostId))
                throw new Exception("Problem parsing Host ID");

            collector.ReResolveDnsName(hostId);
        } 
	}
}
