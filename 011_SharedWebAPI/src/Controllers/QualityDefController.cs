/*
 * Exposes quality definitions over HTTP as list, single-item, update, create and delete actions,
 * plus three lookups that turn a slider value into a metric factor for latency, jitter or packet
 * loss. Each action only binds request data and awaits one matching call on the injected
 * IWebDataService, which does all of the work.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SharedWebAPI.Models;
using SharedWebAPI.Services;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace SharedWebAPI.Controllers
{
    /// <summary>
    /// The class-level [Authorize] applies to every action, so all endpoints need an authenticated
    /// caller; update, create and delete also need the "SettingsManagement" policy.
    /// </summary>
    [ApiController]
    [Route("api/QualityDef")]
    [Authorize]
    [Obfuscation(ApplyToMembers = true)]
    public class QualityDefController : ControllerBase
    {
        private readonly IWebDataService _webDataService;

        public QualityDefController(IWebDataService webDataService)
        {
            _webDataService = webDataService;
        }

        [HttpGet]
        public async Task<IList<QualityDefDTO>> GetQualityDefs([FromQuery] bool? globalSystemOnly)
        {
            // A missing globalSystemOnly query value is passed to the service as false; every
            // action that takes the flag does the same.
            return await _webDataService.GetQualityDefs(globalSystemOnly ?? false);
        }

        [HttpGet("{id}")]
        public async Task<QualityDefDTO> GetQualityDef([FromRoute]int id, [FromQuery] bool? globalSystemOnly)
        {
            return await _webDataService.GetQualityDef(id, globalSystemOnly ?? false);
        }

        /// <summary>
        /// The route has no id here, so the service gets the record to update only from the body
        /// DTO.
        /// </summary>
        [HttpPatch("Update")]
        [Authorize("SettingsManagement")]
        public async Task<QualityDefDTO> UpdateQualityDef([FromBody] QualityDefDTO updatedQualityDef, [FromQuery] bool? globalSystemOnly)
        {
            return await _webDataService.UpdateQualityDef(updatedQualityDef, globalSystemOnly ?? false);
        }

        [HttpPost]
        [Route("Create")]
        [Authorize("SettingsManagement")]
        public async Task<QualityDefDTO> CreateQualityDef([FromBody] QualityDefDTO newQualityDef)
        {
            return await _webDataService.CreateQualityDef(newQualityDef);
        }

        [HttpDelete("{id}")]
        [Authorize("SettingsManagement")]
        public async Task<string> DeleteQualityDef([FromRoute]int id, [FromQuery] bool? globalSystemOnly)
        {
            await _webDataService.DeleteQualityDef(id, globalSystemOnly ?? false);
            // The service call is awaited first, so this message is only returned after it
            // completes without throwing.
            return HttpStatusCodeMessages.noContent;
        }

        /// <summary>
        /// Because of [ApiController], a slider segment that does not bind as a float produces an
        /// automatic 400 response before this method runs.
        /// </summary>
        [HttpGet("LatencyMetricFactor/{slider}")]
        public async Task<QualityMetricFactorDTO> GetLatencyMetricFactor([FromRoute] float slider)
        {
            return await _webDataService.GetLatencyMetricFactor(slider);
        }

        [HttpGet("JitterMetricFactor/{slider}")]
        public async Task<QualityMetricFactorDTO> GetJitterMetricFactor([FromRoute] float slider)
        {
            return await _webDataService.GetJitterMetricFactor(slider);
        }

        /// <summary>
        /// None of the three metric-factor lookups needs the "SettingsManagement" policy, only the
        /// authentication required for the whole class.
        /// </summary>
        [HttpGet("PacketLossMetricFactor/{slider}")]
        public async Task<QualityMetricFactorDTO> GetPacketLossMetricFactor([FromRoute] float slider)
        {
            return await _webDataService.GetPacketLossMetricFactor(slider);
        }
    }
}
