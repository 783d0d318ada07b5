using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ScreenService;
using Seldevel.Controller;
using SharedWebAPI.Controllers;
using SharedWebAPI.Models;

namespace SharedWebAPI.Services
{
    /// <summary>
    /// What the web interface's controllers ask of the engine: targets, summaries, grid rows and graph buckets,
    /// comments, session files and stored sessions, settings pages, alerts and support tickets.
    /// </summary>
    public interface IWebDataService
    {
        ScreenDTO LoadSettingsPage(string screenName, string empty);
        Task<List<SettingsDTO>> GetConfigurations();
        Task<IScreenResponse> GetPage(string screenName, string requestParams, string workingState, string editableSettings);

        Task<SummaryDTO> NewSummary(string name);
        Task<List<SummaryDTO>> GetSummaries();
        Task<string> CreateSummary(string description = "", bool isSidekick = false);
        Task RenameSummary(string webSummaryId, string newName);
        Task CloseSummary(string webSummaryId);
        Task AddSummaryHost(string summaryId, string sessionId);
        Task RemoveTargetFromSummary(string summaryId, string hostQuery);

        Task<string> CreateNewTrace(string targetName, string configId, double? traceInterval, long? agentId, byte? persistenceMode = null);
        Task PauseMeasurements(string webId);
        Task ResumeMeasurements(string webId);
        Task<string> ResetAndRestart(string sessionId);
        Task<bool> RebuildSessionOnAgent(string sessionId, bool createAllNewRoutes);
        Task CloseSession(string webId);
        Task TraceFinalHopOnly(string[] ids);
        Task AssignConfigToTarget(string webId, string configId);
        Task SetTargetTraceInterval(string webId, TimeSpan newTraceInterval);
        Task UseDirectPing(string sessionId, int hostId);
        Task StopUsingDirectPing(string sessionId, int hostId);
        Task<ICollector> GetCollectorBySessionId(string sessionId);

        Task<CommentDTO> AddComment(CommentDTO newComment);
        Task UpdateComment(CommentDTO updatedComment);
        Task DeleteComment(string sessionWebId, long commentId);
        Task<IEnumerable<CommentDTO>> PullCommentHistory(string sessionWebId, DateTime startDate, DateTime endDate);

        Task<DataPointBucketResult> DataPointBuckets(string targetId, DateTime startTime, DateTime endTime, double periodSeconds, bool includeJitter, bool allowLowResolution);
        ColumnDefDTO[] GetColumnDefs(string uniqueID);
        Task<TraceGraphRowsDTO> GetTraceGraphProperties(string[] columnNames, ListType listType, string uniqueID, params IRowUpdateRequest[] requests);
        Task<string[]> GetTraceHistory();
        Task<(string HostID, byte[] Content)> CloseSessionAndReturnPingtreeBytes(string sessionID, DateTime beginRange, DateTime endRange, int MaxSampleCount);
        Task<string> ConvertFileIntoSummary(string summaryId, byte[] fileBytes);

        Task<WebSessionSnapshot[]> GetSessionsList(string[] filterSessionIds);
        Task PerformSessionListCommand(SessionListCommand command);

        Task<List<DataController.AlertEventLogEntryDTO>> GetAlertEventLog(DateTime includeAfter);
        Task<bool> HasAnAlertConfigured();

        Task SendFeedback(string feedback);
        Task SendSupportTicket(string name, string email, string problemStatement, string subject, string webClientLog);
        Task<int> AddInsightFeedback(FeedbackSubmissionDTO newFeedback);
        Task<int> AddSidekickFeedback(FeedbackSubmissionDTO newFeedback);
    }
}
