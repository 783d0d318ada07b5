using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SelfHostedWebAPI.Services;
using SharedWebAPI.Models;
using Seldevel.Sidekick;

namespace SelfHostedWebAPI.Controllers
{
    /// <summary>
    /// Sidekick (SidekickService): its state, its summary, the share pages of its targets, and starting it.
    /// </summary>
    [ApiController]
    [Route("api/sidekick")]
    [Obfuscation(ApplyToMembers = true)]
    public class SidekickController : ControllerBase
    {
        private readonly SidekickService _sidekickService;

        public SidekickController(SidekickService sidekickService)
        {
            _sidekickService = sidekickService;
        }

        [HttpGet]
        public Task<SidekickState> GetCurrentState()
        {
            return _sidekickService.GetCurrentState();
        }

        [HttpGet("summary")]
        public Task<SummaryDTO> GetSidekickSummary()
        {
            return _sidekickService.GetSidekickSummary();
        }

        [HttpGet("exports")]
        public Task<SidekickTargetExport[]> GetExportUrls()
        {
            return _sidekickService.GetExportUrls();
        }

        [HttpPost("start")]
        [Authorize(WebClaimDefinition.TARGET_MANAGEMENT_CLAIM)]
        public Task StartSidekick()
        {
            return _sidekickService.StartSidekick();
        }
    }
}
