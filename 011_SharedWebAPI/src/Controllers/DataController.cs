/*
 * An authorized ASP.NET Core controller under api/data that binds query, route, form and body
 * values and passes each request to the injected IWebDataService, returning the service's result
 * as the response. Most actions are thin asynchronous pass-throughs. Two file actions do more. The
 * download validates the collector ID and confirms a collector exists before asking the service to
 * close the session and return its bytes. The import buffers the uploaded file in memory before
 * handing it over for conversion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SharedWebAPI.Services;
using SharedWebAPI.Models;
using System.Reflection;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;

namespace SharedWebAPI.Controllers
{
    [Route("api/data")]
    [Authorize]
    [ApiController]
    [Obfuscation(ApplyToMembers = true)]
    public class DataController : ControllerBase
    {
        /// <summary>
        /// Sole field, assigned once in the constructor; every action goes through it.
        /// </summary>
        private readonly IWebDataService _webDataService;

        public DataController(IWebDataService webDataService)
        {
            _webDataService = webDataService;
        }

        [Route("DataPointBuckets")]
        [HttpGet]
        public async Task<DataPointBucketResult> DataPointBuckets([FromQuery] string targetId, [FromQuery] DateTime startTime, [FromQuery] DateTime endTime, [FromQuery] double periodSeconds, [FromQuery] bool includeJitter, [FromQuery] bool allowLowResolution = false)
        {
            return await _webDataService.DataPointBuckets(targetId, startTime, endTime, periodSeconds, includeJitter, allowLowResolution);
        }

        [Route("ColumnDefs")]
        [HttpGet]
        public IEnumerable<ColumnDefDTO> ColumnDefs([FromQuery] string uniqueID)
        {
            return _webDataService.GetColumnDefs(uniqueID);
        }

        [Route("TraceGraphRows")]
        [HttpGet]
        public async Task<TraceGraphRowsDTO> TraceGraphRows([FromQuery] IRowUpdateRequest[] requests, [FromQuery] string[] columnNames, [FromQuery] ListType listType, [FromQuery] string uniqueID)
        {
            return await _webDataService.GetTraceGraphProperties(columnNames, listType, uniqueID, requests);
        }
        [Route("GetDefaultTraceHistory")]
        [HttpGet]
        public async Task<string[]> GetDefaultTraceTargetHistory()
        {
            return await _webDataService.GetTraceHistory();
        }
        [Route("DownloadPP2File")]
        [HttpGet]
        public async Task<IActionResult> DownloadPP2File([FromQuery(Name = "ID")] string collectorID, [FromQuery(Name = "BeginTime")] DateTime? beginTime, [FromQuery(Name = "EndTime")] DateTime? endTime, [FromQuery(Name = "MaxSamples")] int? maxSamples)
        {
            // A null or empty ID fails here, before any service call is made.
            if (string.IsNullOrEmpty(collectorID))
                throw new Exception(ap.fs.aI());
            ICollector collector = await _webDataService.GetCollectorBySessionId(collectorID.DecodeFromUrl());
            // The lookup used the URL-decoded ID, but the close call below receives the raw
            // collectorID. Missing BeginTime becomes DateTime.MinValue, missing EndTime becomes
            // default(DateTime), which is also MinValue, and missing MaxSamples becomes -1.
            if (collector == null)
                throw new NotFoundException(ap.fs.ai() + collectorID + ap.fs.aJ());

            (string hostName, byte[] data) = await _webDataService.CloseSessionAndReturnPingtreeBytes(collectorID, beginTime ?? DateTime.MinValue, endTime.GetValueOrDefault(), maxSamples ?? -1);

            // The download name keeps only letters, digits and hyphens from hostName, so "web
            // 01.local" becomes "web01local" before the suffix is appended.
            return File(data, ap.fs.aj(), new String(hostName.Where(c => char.IsLetterOrDigit(c) || c == '-').ToArray()) + ap.fs.aK());
        }

        [Route("ImportPP2File/{summaryId?}")]
        [HttpPost]
        [Consumes("application/octet-stream", "multipart/form-data")]
        public async Task<string> ImportPP2File([FromRoute] string summaryId, [FromForm] IFormFile file)
        {
            byte[] data;
            // The entire upload is held in memory as one byte array, so memory use grows with file
            // size.
            using (MemoryStream ms = new MemoryStream())
            {
                await file.CopyToAsync(ms);
                data = ms.ToArray();
            }

            // summaryId is optional in the route; it is decoded only when present, otherwise the
            // null or empty value is passed to the service as is.
            if (!string.IsNullOrEmpty(summaryId))
                summaryId = summaryId.DecodeFromUrl().ToString();

            string sessionId = await _webDataService.ConvertFileIntoSummary(summaryId, data);
            // The new session ID is wrapped in a DTO and returned as a serialized JSON string
            // rather than an object.
            return new CollectorSessionIdDTO(sessionId).ToJSON();
        }

        /// <summary>
        /// The [action] token makes the route api/data/AddInsightFeedback; the int comes straight
        /// from the service.
        /// </summary>
        [HttpPost("[action]")]
        public async Task<int> AddInsightFeedback([FromBody] FeedbackSubmissionDTO newFeedback)
        {
            return await _webDataService.AddInsightFeedback(newFeedback);
        }
        [HttpPost("[action]")]
        public async Task<int> AddSidekickFeedback([FromBody] FeedbackSubmissionDTO newFeedback)
        {
            return await _webDataService.AddSidekickFeedback(newFeedback);
        }

        /// <summary>
        /// Shape of each entry in the list returned by AlertEventLog.
        /// </summary>
        public class AlertEventLogEntryDTO
        {
            public DateTime Timestamp { get; set; }
            public string TargetName { get; set; }
            public string AgentName { get; set; }
            public string SessionUniqueId { get; set; }
            public string Description { get; set; }
            public string Trigger { get; set; }
            public string AgentUniqueId { get; set; }
            public string AlertName { get; set; }
        }

        [Route("AlertEventLog")]
        [HttpGet]
        public async Task<List<AlertEventLogEntryDTO>> AlertEventLog([FromQuery] DateTime includeAfter)
        {
            // includeAfter is forwarded unchanged; any filtering by time is left to the service.
            return await _webDataService.GetAlertEventLog(includeAfter);
        }

        [Route("HasAnAlertConfigured")]
        [HttpGet]
        public async Task<bool> HasAnAlertConfigured()
        {
            return await _webDataService.HasAnAlertConfigured();
        }
    }
}
