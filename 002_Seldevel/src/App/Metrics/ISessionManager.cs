/*
 * Contract for managing collector sessions as a whole: opening or creating ICollectorSession
 * instances, listing snapshots and ids, reading sizes, summaries and time ranges, and importing,
 * exporting, sending and deleting sessions. It also hands out the alert configuration and squad
 * managers and carries subscribe and unsubscribe pairs for message, status and list callbacks.
 * Being IDisposable, an implementation is released through Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Persistence;
using IcmpSockets;
using MagHubShared.SessionSyncState;

namespace App.Metrics
{
    public interface ISessionManager : IDisposable
    {
        /// <summary>
        /// A bool create travels with the session id; CreateSessionWithOptions below takes a name
        /// and host instead.
        /// </summary>
        ICollectorSession OpenSession(string sessionId, bool create);

        /// <summary>
        /// Only name and host are required; left out, label and filter are empty, both offsets are
        /// 0, mode is CollectorMode.Local, autoStart and persist are false, and recordCount is 0.
        /// </summary>
        ICollectorSession CreateSessionWithOptions(string name, string host, string label = "", string filter = "", long startOffset = 0L, long endOffset = 0L, CollectorMode mode = CollectorMode.Local, bool autoStart = false, bool persist = false, long recordCount = 0L);

        ISessionSnapshot[] GetSnapshots();

        Task<long> GetSessionSizeAsync(string sessionId);

        void ApplySyncState(ISessionSyncState state);

        ISessionSnapshot[] GetSnapshotsFor(string sessionId);

        bool HasPendingChanges();

        /// <summary>
        /// Takes an int id, while DeleteSession and the other session lookups take string ids.
        /// </summary>
        void RemoveSession(int sessionId);

        string ResolveSessionId(string name);

        void SubscribeMessage(MessageHandler handler);

        void UnsubscribeMessage(MessageHandler handler);

        void SubscribeStatus(MessageHandler handler);

        void UnsubscribeStatus(MessageHandler handler);

        void SubscribeList(ListCallback callback);

        void UnsubscribeList(ListCallback callback);

        string[] GetSessionIds();

        void SetAutoSave(bool enabled);

        string GetSessionSummary(string sessionId);

        void GetSessionTimeRange(out DateTime start, out DateTime end, string sessionId);

        /// <summary>
        /// Fills three out values from one text input: a session id, a host and a DateTimeRange.
        /// </summary>
        void ParseSessionRange(string text, out string sessionId, out string host, out DateTimeRange range);

        IAlertConfigManager AlertConfigManager { get; }

        ISquadManager SquadManager { get; }

        /// <summary>
        /// ExportSessions returns raw bytes, while ImportSession reads from a path and returns a
        /// SessionQuery.
        /// </summary>
        byte[] ExportSessions();

        SessionQuery ImportSession(string path);

        void DeleteSession(string sessionId);

        ISessionSnapshot GetSnapshot(string sessionId);

        Task SendSessionsAsync(IEnumerable<string> sessionIds, string destination);
    }
}
