/*
 * Exposes authenticated HTTP endpoints under the "cmd" route that hand each request to the
 * injected IWebDataService and return its result or a fixed true. Every action requires an
 * authenticated caller, and most write actions also need a named policy such as TargetManagement
 * or SummaryManagement. The controller keeps no state of its own beyond the service reference, so
 * calls need no set order. For an action that returns bool, true means only that the awaited
 * service call finished; any exception it throws goes back to the caller instead of false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using ScreenService;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using Seldevel.Persistence;
using Seldevel.Utils;

namespace SharedWebAPI.Controllers
{
    /// <summary>
    /// Class-level Authorize means actions with no policy of their own still reject anonymous
    /// callers.
    /// </summary>
    [Route("cmd")]
    [Authorize]
    [ApiController]
    [Obfuscation(ApplyToMembers = true)]
    public class CommandController : ControllerBase
    {
        /// <summary>
        /// Assigned once by dependency injection and shared by every action of this request's
        /// controller instance.
        /// </summary>
        private readonly IWebDataService _webDataService;

        public CommandController(IWebDataService webDataService)
        {
            _webDataService = webDataService;
        }

        [HttpGet]
        [Route("getscreen")]
        public ScreenDTO GetScreen(string screenName)
        {
            // The second argument is always the empty string here, so callers can only choose the
            // screen name.
            return _webDataService.LoadSettingsPage(screenName, string.Empty);
        }

        [Route("getsettingslist")]
        [HttpGet]
        public async Task<List<SettingsDTO>> GetSettingsList()
        {
            var res = await _webDataService.GetConfigurations();

            return res;
        }

        [HttpPost]
        [Authorize("AlertsManagement")]
        [Route("getpage")]
        public async Task<IScreenResponse> GetPage([FromBody]GetPageRequestDTO getPageRequest)
        {
            // All four fields of the POST body go to the service unchanged; the body is bound as
            // JSON because of FromBody.
            var res = await _webDataService.GetPage(getPageRequest.ScreenName, getPageRequest.RequestParams, 
                                                    getPageRequest.WorkingState, getPageRequest.EditableSettings);
            return res;
        }

        [HttpGet]
        [Route("newsummary")]
        [Authorize("SummaryManagement")]
        public async Task<SummaryDTO> NewSummary([FromQuery(Name = "name")] string name, [FromQuery(Name = "addhost")] string addHost)
        {
            // Only the name query value reaches the service.
            return await _webDataService.NewSummary(name);
        }

        [HttpGet]
        [Route("getsummaries")]
        public async Task<IEnumerable<SummaryDTO>> GetSummaries()
        {
            return await _webDataService.GetSummaries();
        }
        
        [HttpGet]
        [Route("newtarget")]
        [Authorize("TargetManagement")]
        public async Task<string> NewTarget([FromQuery(Name = "target")] string target,
                                            [FromQuery(Name = "configID")] string configID,
                                            [FromQuery(Name = "traceInterval")]
                                            int? traceInterval,
                                            [FromQuery(Name = "agentID")] long? agentID)
        {
            // traceInterval and agentID are nullable, so a missing query value arrives at the
            // service as null rather than zero.
            return await _webDataService.CreateNewTrace(target, configID, traceInterval, agentID);
        }

        [HttpGet]
        [Route("addhost")]
        [Authorize("TargetManagement")]
        public async Task<bool> AddHostToSummary([FromQuery(Name = "host")] string hostQuery,
                                                 [FromQuery(Name = "ID")] string summaryId)
        {
            // Argument order is swapped against the query names: summary id goes first, then the
            // host text.
            await _webDataService.AddSummaryHost(summaryId, hostQuery);
            return true;
        }

        [HttpGet]
        [Route("removefromsummary")]
        [Authorize("TargetManagement")]
        public async Task<bool> RemoveFromSummary([FromQuery(Name = "host")] string hostQuery,
                                                  [FromQuery(Name = "ID")] string summaryId)
        {
            // Same swap as adding a host: the summary id is passed before the host query.
            await _webDataService.RemoveTargetFromSummary(summaryId, hostQuery);

            return true;
        }

        [HttpGet]
        [Route("renamesummary")]
        [Authorize("SummaryManagement")]
        public async Task<bool> RenameSummary([FromQuery(Name = "name")] string newName,
                                              [FromQuery(Name = "ID")] string summaryId)
        {
            await _webDataService.RenameSummary(summaryId, newName);
            return true;
        }

        [HttpGet]
        [Route("closesummary")]
        [Authorize("SummaryManagement")]
        public async Task<bool> CloseSummary([FromQuery(Name = "ID")] string id)
        {
            await _webDataService.CloseSummary(id);
            return true;
        }

        [HttpGet]
        [Route("createsummary")]
        [Authorize("SummaryManagement")]
        public async Task<bool> CreateSummary(string name = "")
        {
            // When the name query value is absent, the default empty string is passed on.
            await _webDataService.CreateSummary(name);
            return true;
        }


        [HttpGet]
        [Route("stoptrace")]
        [Authorize("TargetManagement")]
        public async Task<bool> StopTrace([FromQuery(Name = "ID")] string webId)
        {
            // The route says stop, but the service call pauses measurements, which ResumeTrace
            // below undoes.
            await _webDataService.PauseMeasurements(webId);
            return true;
        }

        [HttpGet]
        [Route("resumetrace")]
        [Authorize("TargetManagement")]
        public async Task<bool> ResumeTrace([FromQuery(Name = "ID")] string webId)
        {
            await _webDataService.ResumeMeasurements(webId);
            return true;
        }

        [HttpGet]
        [Route("resettrace")]
        [Authorize("TargetManagement")]
        public async Task<string> ResetTrace([FromQuery(Name = "ID")] string SessionID)
        {
            // Returns the service's string result directly, not a fixed flag.
            return await _webDataService.ResetAndRestart(SessionID);
        }

        /// <summary>
        /// With no Route template of its own, this GET action is matched on the controller route
        /// "cmd" alone.
        /// </summary>
        [HttpGet]
        [Authorize("TargetManagement")]
        public async Task<bool> RebuildSessionOnAgent(string sessionId, bool createAllNewRoutes)
        {
            await _webDataService.RebuildSessionOnAgent(sessionId, createAllNewRoutes);

            return true;
        }

        [HttpGet]
        [Route("close")]
        [Authorize("TargetManagement")]
        public async Task<bool> Close([FromQuery(Name = "ID")] string webId)
        {
            await _webDataService.CloseSession(webId);
            return true;
        }

        [HttpGet]
        [Route("finalHop")]
        [Authorize("TargetManagement")]
        public async Task<bool> TraceFinalHopOnly([FromQuery(Name = "Ids")] string[] ids)
        {
            // Ids binds from repeated Ids query values, for example ?Ids=a&Ids=b gives a
            // two-element array.
            await _webDataService.TraceFinalHopOnly(ids);

            return true;
        }

        [HttpGet]
        [Route("updateConfigurationId")]
        [Authorize("TargetManagement")]
        public async Task<bool> UpdateConfigurationId(string webId, string configId)
        {
            await _webDataService.AssignConfigToTarget(webId, configId);

            return true;
        }

        [HttpGet]
        [Route("updateTraceInterval")]
        [Authorize("TargetManagement")]
        public async Task<bool> UpdateTraceInterval(string webId, long traceIntervalInMS)
        {
            // The raw millisecond count becomes a TimeSpan, for example 5000 gives five seconds; a
            // negative value is passed through as a negative span.
            await _webDataService.SetTargetTraceInterval(webId, TimeSpan.FromMilliseconds(traceIntervalInMS));

            return true;
        }

        #region ChatLog

        [HttpPost]
        [Route("sendfeedback")]
        public async Task<bool> SendFeedback(string feedback)
        {
            // Needs only an authenticated user; the feedback text binds from the query string as a
            // simple type.
            await _webDataService.SendFeedback(feedback);

            return true;
        }

        [HttpPost]
        [Route("sendsupportticket")]
        public async Task<bool> SendSupportTicket(string name, string email, string problemStatement, [FromBody]string webClientLog)
        {
            // Name, email and problem statement come from the query, while the client log is the
            // raw JSON string body; the fourth argument is always empty here.
            await _webDataService.SendSupportTicket(name, email, problemStatement, string.Empty,
                                                    webClientLog);

            return true;
        }

        #endregion

        #region Comments

        [Authorize("TargetManagement")]
        [HttpPut]
        [Route("createcomment")]
        public async Task<CommentDTO> CreateComment(CommentDTO newComment)
        {
            // Under ApiController the complex CommentDTO parameter is read from the request body,
            // and the saved comment from the service is returned.
            return await _webDataService.AddComment(newComment);
        }

        [Authorize("TargetManagement")]
        [HttpDelete]
        [Route("deletecomment")]
        public async Task<bool> DeleteComment(string sessionWebId, string commentId)
        {
            // Convert.ToInt64 throws a FormatException for non-numeric text and turns a null
            // string into 0 before the service sees it.
            await _webDataService.DeleteComment(sessionWebId, Convert.ToInt64(commentId));

            return true;
        }

        [Authorize("TargetManagement")]
        [HttpPatch]
        [Route("updatecomment")]
        public async Task<bool> UpdateComment(CommentDTO updatedComment)
        {
            // The whole comment object is taken from the body and handed on to the service.
            await _webDataService.UpdateComment(updatedComment);

            return true;
        }

        [HttpGet]
        [Route("getcomments")]
        public async Task<IEnumerable<CommentDTO>> GetComments(string sessionWebId, DateTime startDate, DateTime endDate)
        {
            // Both dates bind from the query string and bound the history the service returns for
            // the session.
            return await _webDataService.PullCommentHistory(sessionWebId, startDate, endDate);
        }

        #endregion
        
        [HttpPost]
        [Route("use-direct-ping")]
        public async Task<bool> UseDirectPing([FromQuery] string sessionId, [FromQuery] int hostId)
        {
            // hostId must parse as an int from the query, or model validation rejects the request
            // before this runs.
            await _webDataService.UseDirectPing(sessionId, hostId);

            return true;
        }
        
        [HttpPost]
        [Route("stop-using-direct-ping")]
        public async Task<bool> StopUsingDirectPing([FromQuery] string sessionId, [FromQuery] int hostId)
        {
            // Takes the same session and host pair as UseDirectPing.
            await _webDataService.StopUsingDirectPing(sessionId, hostId);

            return true;
        }

        [HttpGet]
        [Route("getagentlist")]
        public Task<IEnumerable<SentinelDTO>> GetAgentList()
        {
            // Builds the list in memory without touching the service and wraps it in a finished
            // task.
            return Task.FromResult(
                new List<SentinelDTO>
                {
                    new SentinelDTO
                    {
                        // The name is the server's machine name, and the id is a new Guid encoded
                        // by ToBase32, so it changes on every call.
                        Name     = Environment.MachineName,
                        UniqueID = Guid.NewGuid().ToBase32(),
                    }
                }.AsEnumerable());
        }
    }
}
