/*
 * Builds plain-text health and diagnostic lines about a server for error reports: database
 * integrity, license debug info, collector counts, sentinel and cloud-connect session state, and
 * the sizes of known files under target folders. Most checks run through TimeoutRunner.RunAsync
 * with a fixed time limit and turn any failure into a message line instead of throwing, so one
 * failing check does not stop the rest of a report. CheckFileSets is the exception: a cancellation
 * requested between targets propagates to the caller. The methods share no state, so they can be
 * called in any order.
 */
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using FileWatch;
using aka;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
namespace ErrorReporting
{
    public static class ServerHealthReports
    {
        /// <summary>
        /// Allows the integrity query 5 seconds and returns the joined integrity lines, or a single
        /// message line on cancellation or error.
        /// </summary>
        public static async Task<string> CheckDatabaseIntegrity(IPingServer server, CancellationToken cancellationToken)
        {
            try
            {
                return await TimeoutRunner.RunAsync(() =>
                {
                    string[] integrity = server.GetDatabaseIntegrity();
                    // The Messages2.cV() text separates the lines, so an empty integrity array
                    // yields only the leading Messages2.JL() text.
                    return Messages2.JL() + string.Join(Messages2.cV(), integrity);
                }, TimeSpan.FromSeconds(5), cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException _)
            {
                return Messages2.Jl();
            }
            catch (Exception ex)
            {
                return Messages2.JM() + ex.Message;
            }
        }

        /// <summary>
        /// Allows 2.5 seconds. Failures come back as a one-element array, so callers always receive
        /// an array.
        /// </summary>
        public static async Task<string[]> GetLicenseDebugInfo(ILicenseService licenseService, CancellationToken cancellationToken)
        {
            try
            {
                return await TimeoutRunner.RunAsync(() => licenseService.GetDebugInfo(true, true), TimeSpan.FromSeconds(2.5), cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException _)
            {
                return new string[] {
                    Messages2.Jm()
                };
            }
            catch (Exception ex)
            {
                return new string[] {
                    Messages2.JN() + ex.Message
                };
            }
        }

        /// <summary>
        /// Queries both counters inside one 2.5-second window.
        /// </summary>
        public static async Task<string> GetCollectorStatus(IPingServer server, CancellationToken cancellationToken)
        {
            try
            {
                return await TimeoutRunner.RunAsync(() =>
                {
                    int collectorCount = server.CollectorCount();
                    int runningCount = server.RunningCollectorCount();
                    // The total collector count is format argument 0 and the running count is
                    // argument 1.
                    return string.Format(Messages2.Jn(), collectorCount, runningCount);
                }, TimeSpan.FromSeconds(2.5), cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException _)
            {
                return Messages2.JO();
            }
            catch (Exception ex)
            {
                return Messages2.Jo() + ex.Message;
            }
        }

        /// <summary>
        /// Loads the cloud settings from settingsPath, then appends the sentinel section followed
        /// by the cloud-session section.
        /// </summary>
        public static async Task<string[]> CollectAllDiagnostics(string settingsPath, IPingServer server, CancellationToken cancellationToken)
        {
            var lines = new List<string>();
            try
            {
                CloudServerSettings settings = new SettingStorage(settingsPath, null).GetServerSettings().CloudServerSettings;
                lines.AddRange(await ServerHealthReports.GetSentinelReport(settings, server, cancellationToken).ConfigureAwait(false));
                lines.AddRange(await ServerHealthReports.GetCloudSessionReport(server, cancellationToken).ConfigureAwait(false));
            }
            catch (Exception ex)
            {
                lines.Add(Messages2.JP() + ex.Message);
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Returns a Messages2.Jp() header line followed by one line per session. On failure the
        /// header is kept and an error line is appended.
        /// </summary>
        public static async Task<List<string>> GetCloudSessionReport(IPingServer server, CancellationToken cancellationToken)
        {
            var lines = new List<string>();
            lines.Add(Messages2.Jp());
            try
            {
                // If the token is already cancelled, Task.Run throws here. That exception lands in
                // the catch below, so the method still returns rather than throwing.
                Seldevel.Model.ICloudConnectSessionInfo[] sessions = await Task.Run(() => server.GetCloudConnectSessionInfos(), cancellationToken).ConfigureAwait(false);
                foreach (Seldevel.Model.ICloudConnectSessionInfo session in sessions)
                {
                    // Stops between sessions when cancelled and returns the lines gathered so far.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    // The collected and persisted times each use the current culture's long date
                    // string followed directly by its long time string.
                    lines.Add(string.Format(Messages2.JQ(), new object[] {
                        session.OriginalTarget,
                        session.Status,
                        session.SessionUniqueID,
                        session.HubSessionID,
                        session.LastSampleSetCollectedDateTime.ToLongDateString() + session.LastSampleSetCollectedDateTime.ToLongTimeString(),
                        session.LastSampleSetPersistedDateTime.ToLongDateString() + session.LastSampleSetPersistedDateTime.ToLongTimeString(),
                        session.LastSampleSetDbId
                    }));
                }
            }
            catch (Exception ex)
            {
                lines.Add(Messages2.Jq() + ex.Message);
            }
            return lines;
        }

        /// <summary>
        /// Lists the sentinel-client flag first. Agent name, link ID and connection details follow
        /// only when IsSentinelClient is true, and empty name or link values are skipped.
        /// </summary>
        public static async Task<List<string>> GetSentinelReport(CloudServerSettings settings, IPingServer server, CancellationToken cancellationToken)
        {
            var lines = new List<string>();
            try
            {
                // The lambda adds to the same list it returns. If it fails partway, the lines
                // already added stay in place and the error line follows them.
                lines = await TimeoutRunner.RunAsync(() =>
                {
                    lines.Add(string.Format(Messages2.JR(), settings.IsSentinelClient));
                    if (settings.IsSentinelClient)
                    {
                        if (!string.IsNullOrEmpty(settings.AgentName))
                        {
                            lines.Add(Messages2.Jr() + settings.AgentName);
                        }
                        if (!string.IsNullOrEmpty(settings.AgentLinkID))
                        {
                            lines.Add(Messages2.JS() + settings.AgentLinkID);
                        }
                        // This blocks on the async call inside the timed work item, so the
                        // 3-second limit covers the wait as well.
                        ISentinelConnectionInfo connectionInfo = server.GetSentinelConnectionInfo().GetAwaiter().GetResult();
                        lines.Add(string.Format(Messages2.Js(), connectionInfo.OpenSentinelSessions));
                        lines.Add(Messages2.JT() + connectionInfo.ConnectionState.ToString());
                        lines.Add(Messages2.Jt() + connectionInfo.LastConnectionErrorMessage);
                    }
                    return lines;
                }, TimeSpan.FromSeconds(3), cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                lines.Add(Messages2.JU() + ex.Message);
            }
            return lines;
        }

        /// <summary>
        /// Each target gets its own 2.5-second window, and the per-target result lines are joined
        /// with Messages2.l().
        /// </summary>
        public static async Task<string> CheckFileSets(IEnumerable<DiagnosticTarget> targets, CancellationToken cancellationToken)
        {
            var fileNames = new[] {
                Messages2.F(),
                Messages2.Jv(),
                Messages2.JW()
            };
            var results = new List<string>();
            foreach (DiagnosticTarget target in targets)
            {
                try
                {
                    // Returns null when none of the three files exists, so targets with nothing
                    // found add no line.
                    string result = await TimeoutRunner.RunAsync(() =>
                    {
                        string basePath = target.BasePath;
                        string header = target.Title + Messages2.Ju();
                        bool found = false;
                        var sizes = new List<string>();
                        foreach (string fileName in fileNames)
                        {
                            try
                            {
                                // Plain concatenation, so BasePath must already end with a path
                                // separator. For example, with two of the three files present, the
                                // line is the title header followed by those two size entries.
                                string path = basePath + fileName;
                                if (File.Exists(path))
                                {
                                    var info = new FileInfo(path);
                                    sizes.Add(FileSizeFormatter.ToFullByteWithSuffix(info.Length, 1, Messages2.F()) + fileName);
                                    found = true;
                                }
                            }
                            catch
                            {
                            }
                        }
                        if (!found)
                        {
                            return null;
                        }
                        return header + string.Join(Messages2.JV(), sizes);
                    }, TimeSpan.FromSeconds(2.5), cancellationToken).ConfigureAwait(false);
                    if (result != null)
                    {
                        results.Add(result);
                    }
                }
                catch (OperationCanceledException _)
                {
                    results.Add(Messages2.Jw() + target.Title + Messages2.JX());
                }
                catch (Exception ex)
                {
                    results.Add(Messages2.Jx() + target.Title + Messages2.JY() + ex.Message);
                }
                // Unlike the other checks, cancellation here throws to the caller after the
                // current target. The results gathered so far are then not returned.
                cancellationToken.ThrowIfCancellationRequested();
            }
            return string.Join(Messages2.l(), results);
        }

        /// <summary>
        /// Describes one folder to check: BasePath is prefixed to each file name, and Title labels
        /// the result line and any error line.
        /// </summary>
        public class DiagnosticTarget
        {
            public string BasePath { get; set; }

            public string Title { get; set; }

            public DiagnosticTarget()
            {
            }
        }
    }
}
