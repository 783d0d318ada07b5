/*
 * Builds, once at construction, the list of alert log rows shown to the client. It fetches every
 * log entry from the alert server and labels each one with the display name of the host that its
 * session's collector targets. Collectors are looked up through the controller once per session
 * ID, and the session is loaded first when no collector exists yet.
 */
using System.Collections.Generic;
using Annotations;
using Seldevel.Alerts;
using Seldevel.Controller;

namespace AlertClient
{
	#region Client
	public class AlertLogViewModel : IAlertLogSource
    {
        private readonly IList<AlertLogEntryModel> _logEntries = new System.Collections.Generic.List<AlertLogEntryModel>();

        public IEnumerable<AlertLogEntryModel> GetLogEntries()
        {
            return _logEntries;
        }

        public AlertLogViewModel(IAlertSystem server, IPingServer controller)
        {
            var entries = server.GetAlertLogEntries();
            // Caches the resolved collector per session ID, null included, so each distinct
            // session is looked up through the controller at most once.
            var sessions = new Dictionary<string, ICollector>();

            foreach (var e in entries)
            {
                ICollector collector;
                if (sessions.ContainsKey(e.SessionID))
                    collector = sessions[e.SessionID];
                else
                {
                    string id = controller.GetCollectorIDBySessionID(e.SessionID);
                    collector = controller.GetCollectorByID(id);
                    if (collector == null)
                    {
                        // With no collector for the session, the session is loaded and its
                        // returned ID is used for a second lookup, which may still give null.
                        string sid = controller.LoadSession(e.SessionID);
                        collector = controller.GetCollectorByID(sid);
                    }
                    sessions.Add(e.SessionID, collector);
                }

                // A null collector or host gives the placeholder name instead of an exception.
                var handler = collector?.TargetHost?.FullDisplayName ?? "<Deleted Host>";

                var model = new AlertLogEntryModel(e, handler);
                _logEntries.Add(model);
            }
        }
    }
    #endregion
}
