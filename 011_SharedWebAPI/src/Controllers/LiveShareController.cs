using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Seldevel.ExceptionManagement;
using SharedWebAPI.Models;
using SharedWebAPI.Services;

namespace SharedWebAPI.Controllers
{
    /// <summary>
    /// The live share links of summaries (ILiveShareService), and opening one: its id and password go into the live
    /// share cookie, which lets the viewer see the link's summary.
    /// </summary>
    [ApiController]
    [Authorize(WebClaimDefinition.LIVESHARE_MANAGEMENT_CLAIM)]
    [Route("api/liveshare")]
    [Obfuscation(ApplyToMembers = true)]
    public class LiveShareController : ControllerBase
    {
        private readonly ILiveShareService _liveShareService;

        public LiveShareController(ILiveShareService liveShareService)
        {
            _liveShareService = liveShareService;
        }

        [HttpGet]
        public Task<IEnumerable<LiveShareLink>> GetAllLinks()
        {
            return _liveShareService.GetAllLinks();
        }

        [HttpGet("summary/{summaryID}")]
        public Task<IEnumerable<LiveShareLink>> GetLinksForSummary([FromRoute] string summaryID)
        {
            return _liveShareService.GetLinksForSummary(summaryID);
        }

        [HttpGet("{shareId}")]
        public Task<LiveShareLink> GetLink([FromRoute] string shareId)
        {
            return _liveShareService.GetLink(shareId);
        }

        [HttpGet("{shareId}/url")]
        public async Task<string> GetUrl([FromRoute] string shareId)
        {
            return _liveShareService.BuildUrl(await _liveShareService.GetLink(shareId));
        }

        [HttpGet("{shareId}/history")]
        public Task<IEnumerable<LiveShareHistory>> GetHistoryForLink([FromRoute] string shareId)
        {
            return _liveShareService.GetHistoryForLink(shareId);
        }

        [HttpPost]
        public Task<LiveShareLink> CreateLink([FromBody] LiveShareLink newLink)
        {
            return _liveShareService.CreateLink(newLink);
        }

        [HttpPatch("{shareId}")]
        public Task<LiveShareLink> EditLink([FromRoute] string shareId, [FromBody] LiveShareLink editedLink)
        {
            return _liveShareService.EditLink(shareId, editedLink);
        }

        [HttpDelete("{shareId}")]
        public Task<LiveShareLink> DeleteLink([FromRoute] string shareId)
        {
            return _liveShareService.DeleteLink(shareId);
        }

        [AllowAnonymous]
        [HttpPost("open/{shareId}/{securePW}")]
        public async Task<string> Open([FromRoute] string shareId, [FromRoute] string securePW)
        {
            LiveShareLink link = await _liveShareService.GetLink(shareId);
            if (link.SecurePW != securePW)
                throw new UnauthorizedException("Invalid liveshare link");

            Response.Cookies.Append(nameof(_Strings.LiveShareCookie), shareId + "/" + securePW);
            await _liveShareService.AddLinkHistory(new LiveShareHistory { LinkId = link.DbId, Action = nameof(Open) });
            return link.SummaryID;
        }
    }
}
