using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;
using SharedWebAPI.Services;
using SharedWebAPI.Hubs;
using Seldevel.Controller;
using Seldevel.Model;
namespace SelfHostedWebAPI.Services
{
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class SelfHostedEventBroadcastingService
    {

        /// <summary>
        /// When this is null, every method below returns without sending anything.
        /// </summary>
        private IHubContext<SharedSignalRHub> _hubContext;

        public SelfHostedEventBroadcastingService(
		IHubContext<SharedSignalRHub> hubContext
		)
        {
            _hubContext = hubContext;
        }
        // Event when Cloud connect account counts are updated
        public void CloudConnectAccountUpdated()
        {
            if (_hubContext == null)
                return;

            // The send task is discarded rather than awaited, so the caller returns before
            // delivery and a failed send is never reported here.
            _ = this._hubContext.Clients.All.SendAsync(SignalRRegistrationConstants.CC_ACCOUNT_CHANGED);
        }

        // Event when summaries have changed that will update the list of summaries
        public void SummaryListChanged()
        {
            if (_hubContext == null)
                return;

            _ = this._hubContext.Clients.All.SendAsync(SignalRRegistrationConstants.SUMMARY_LIST_CHANGED);
        }

        // Event when the server settings have changed
        public void SettingsChanged()
        {
            if (_hubContext == null)
                return;

            _ = this._hubContext.Clients.All.SendAsync(SignalRRegistrationConstants.SETTINGS_CHANGED);
        }

        // Event when the trial state is updated
        public void TrialUpdated()
        {
            if (_hubContext == null)
                return;

            _ = this._hubContext.Clients.All.SendAsync(SignalRRegistrationConstants.TRIAL_UPDATED);
        }

        // Event will be triggered from a new trace for the session
        public void Coll_TraceHopEvent(Targets.ParsedSessionId id, DateTime traceDateTime)
        {
            if (_hubContext == null)
                return;

            // Send a message to clients with the event information. We need to spawn this off in its own working task
            // so the message service doesn't automatically block awaiting our response (the default case)
            FireAndForget.Run(this._hubContext.Clients.Group(id.GetId())
                .SendAsync(SignalRRegistrationConstants.COLL_TRACE_EVENT, id.GetId(), traceDateTime.ToLocalTime()), ex => { return; });
        }

        // Event will be triggered from comment
        public void CommentChanged(Targets.ParsedSessionId id, DateTime commentDateTime, String? changeType)
        {
            if (_hubContext == null)
                return;

            // Send a message to clients with the event information. We need to spawn this off in its own working task
            // so the message service doesn't automatically block awaiting our response (the default case)
            Task? sendTask = this._hubContext.Clients
                ?.Group(SignalRRegistrationConstants.COMMENT_GROUP_NOTIFICATION_PREFIX + id.GetId())
                ?.SendAsync(SignalRRegistrationConstants.COMMENT_CHANGED, id.GetId(), commentDateTime.ToLocalTime(), changeType);
            // The null-conditional chain can yield no task, so only a real send task is handed to
            // FireAndForget.
            if (sendTask == null)
                return;

            // Send errors reach a handler that ignores them, so a failed notification leaves the
            // caller unaffected.
            FireAndForget.Run(sendTask, ex => { return; });
        }

        /// <summary>
        /// Goes to the plain session-id group shared with trace events, not the prefixed group that
        /// receives comment changes.
        /// </summary>
        public void SignalRouteChanged(Targets.ParsedSessionId id)
        {
            if (_hubContext == null)
                return;

            // Send a message to clients with the event information. We need to spawn this off in its own working task
            // so the message service doesn't automatically block awaiting our response (the default case)
            _ = this._hubContext.Clients.Group(id.GetId())
                .SendAsync(SignalRRegistrationConstants.SIGNALROUTE_CHANGED, id.GetId());
        }
        // Event will be triggered from a new trace for the summary
        public void Summary_TraceHopEvent(String webSummaryId, String sessionId, DateTime traceDateTime)
        {
            // ToLocalTime converts to the server's zone before sending. A Local value is left as
            // is, and an Unspecified value is treated as UTC, so callers should pass UTC or Local
            // times.
            if (_hubContext == null)
                return;
            // Send a message to clients with the event information. We need to spawn this off in its own working task
            // so the message service doesn't automatically block awaiting our response (the default case)
            _ = this._hubContext.Clients.Group(webSummaryId)
                .SendAsync(SignalRRegistrationConstants.SUMARY_TRACE_EVENT, webSummaryId, sessionId, traceDateTime.ToLocalTime());
        }

        // Event when a summary has changed that will refresh the details of summaries
        public void SummaryChanged(string webSummaryId)
        {
            // Unlike Summary_TraceHopEvent, which only reaches the summary's group, this goes to
            // every connected client with the id as its payload.
            if (_hubContext == null)
                return;

            // Send a message to clients with the event information. We need to spawn this off in its own working task
            // so the message service doesn't automatically block awaiting our response (the default case)
            _ = this._hubContext.Clients.All.SendAsync(SignalRRegistrationConstants.SUMMARY_CHANGED, webSummaryId);
        }

        // Event when a user account for site is updated. We need to spawn this off in its own working task
        // so the message service doesn't automatically block awaiting our response (the default case)
        public void UserUpdated(string userName)
        {
            if (_hubContext == null)
                return;

            // Reaches every connection whose user identifier equals userName, not just one
            // connection.
            _ = this._hubContext.Clients.Users(userName).SendAsync(SignalRRegistrationConstants.USER_UPDATED);
        }
    }
}
