/*
 * Adapts the ping server service's sentinels and stored sessions to the web layer's DTOs and
 * commands. GetAllSessions fetches the sentinel list once and then labels each stored session with
 * its sentinel's name, joining the two by ID in memory. The other members mostly forward one call
 * to the same service, adding a prefix, a guard or a loop over IDs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;

using SharedWebAPI.Models;
using SharedWebAPI.Services;



using Seldevel.Controller;
using Seldevel.Persistence;


namespace SelfHostedWebAPI.Services
{
    public partial class SelfHostedDataService : IWebDataService
    {
        private async Task<SentinelDTO[]> GetAgentsListWithDetails()
        {
            // Yields null rather than an empty array when the service returns null, which is why
            // lookups below use ?. on the list.
            var agentList = (await _selfHostedPingServerService.GetSentinels())?.Select(a => new SentinelDTO(a))?.ToArray();

            return agentList;
        }

        public async Task<WebSessionSnapshot[]> GetAllSessions(string[] filterSessionIds = null)
        {
            var agentList = await GetAgentsListWithDetails();

            // A null filter keeps every session, while an empty array keeps none; with filter {a}
            // over sessions a and b, only a is returned.
            var sessions = (await _selfHostedPingServerService.GetAllStoredSessions()).
                               Where(s => filterSessionIds == null || filterSessionIds.Contains(s.SessionID)).
                               Select(s =>
                               {
                                   var sessionDTO = new WebSessionSnapshot(s);
                                   // Sessions with no sentinel ID get a fixed label and skip the
                                   // lookup.
                                   if (string.IsNullOrEmpty(s.SentinelID))
                                   {
                                       sessionDTO.SentinelName = Strings.StringDecoder.GetString105();
                                   }
                                   else
                                   {
                                       // Linear search for each session; if the agent list is null
                                       // or no ID matches, the fallback label embeds the raw
                                       // sentinel ID between two fixed strings.
                                       var sentinel = agentList?.FirstOrDefault(ag => ag.UniqueID == s.SentinelID);
                                       if (sentinel == null)
                                       {
                                           sessionDTO.SentinelName = Strings.StringDecoder.GetString106() + s.SentinelID + Strings.StringDecoder.GetString107();
                                       }
                                       else
                                       {
                                           sessionDTO.SentinelName = sentinel.Name;
                                       }
                                   }

                                   return sessionDTO;
                               }).
                               ToArray();

            return sessions;
        }

        public async Task ForceReconnect(string sentinelId)
        {
            await _selfHostedPingServerService.ForceReconnect(sentinelId);
        }

        public async Task<string> GetSentinelConfigLinkID(string agentId)
        {
            // The service's link ID is appended to a fixed prefix.
            var sentinelLink = Strings.StringDecoder.GetString103() + await _selfHostedPingServerService.GetSentinelConfigLinkID(agentId);

            return sentinelLink;
        }

        public async Task UpdateSentinelName(string sentinelUniqueID, string newName, bool isTemplate = false)
        {
            // Template sentinels are rejected before the service is called, so nothing is renamed.
            if (isTemplate) throw new Exception(Strings.StringDecoder.GetString104());

            await _selfHostedPingServerService.UpdateSentinelName(sentinelUniqueID, newName);
        }

        public async Task ManageStoredSessionAsync(SessionListCommand command)
        {
            if (command.Type == SessionListCommandType.Load)
            {
                // IDs are loaded one at a time in order; an exception from one stops the rest, and
                // earlier ones stay loaded.
                foreach (var id in command.IDs)
                {
                    await _selfHostedPingServerService.LoadSession(id);
                }
            }
            else if (command.Type == SessionListCommandType.Delete)
            {
                // Same sequential pattern as Load: a failed delete leaves earlier IDs already
                // deleted.
                foreach (var id in command.IDs)
                {
                    await _selfHostedPingServerService.DeleteSessionAsync(id);
                }
            }
            else if (command.Type == SessionListCommandType.Download)
            {
            }
            else
            {
                // Any command type other than Load, Delete or Download raises an exception naming
                // that type.
                throw new Exception(string.Format(Strings.StringDecoder.GetString108(), command.Type));
            }
        }

        public async Task<SummaryDTO> GetSummaryDetail(string summaryId)
        {
            // Returns null when no summary has a matching UniqueID.
            var summaryDetail = (await GetSummaries()).FirstOrDefault(s => s.UniqueID == summaryId);

            return summaryDetail;
        }
    }
}
