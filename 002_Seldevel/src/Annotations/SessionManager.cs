/*
 * Hands out Session objects from an in-memory concurrent map: it creates them on request, reopens
 * stored ones and removes them on delete. A session's name is its ID, so CreateSessionWithOptions
 * and OpenSession both key the map by it, and ResolveSessionId and GetSessionIds return those
 * keys. Error, message, status and list subscribers sit in four multicast delegate fields changed
 * by a lock-free compare-and-swap loop. Snapshot, sync, import, export and size members return
 * fixed values such as empty arrays, null, zero or completed tasks without reading the map.
 */
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Common;
using System.Threading.Tasks;
using App.Metrics;
using System;
using System.Linq;
using IcmpSockets;
using Seldevel.Settings;

namespace Annotations {
	public class SessionManager : ISessionManager, System.IDisposable {
		private System.Action<System.Exception> _errorOccurred;
		/// <summary>
		/// Installs the combined delegate with CompareExchange only if the field still holds the
		/// one read; if another thread got there first, the loop retries with its value, so
		/// concurrent adds and removes are not lost. The object casts force a reference comparison.
		/// </summary>
		public void AddErrorHandler(System.Action<System.Exception> handler) {
			System.Action<System.Exception> current = this._errorOccurred;
			System.Action<System.Exception> original;
			do {
				original = current;
				System.Action<System.Exception>	combined = (System.Action<System.Exception>)System.Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this._errorOccurred, combined, original);
			} while ((object)current != (object)original);
		}
		/// <summary>
		/// Delegate.Remove takes out the last occurrence of handler; an unknown handler leaves the
		/// field as it was, and removing the last one leaves null.
		/// </summary>
		public void RemoveErrorHandler(System.Action<System.Exception> handler) {
			System.Action<System.Exception> current = this._errorOccurred;
			System.Action<System.Exception> original;
			do {
				original = current;
				System.Action<System.Exception>	updated = (System.Action<System.Exception>)System.Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this._errorOccurred, updated, original);
			} while ((object)current != (object)original);
		}
		private MessageHandler _messageHandlers;
		public void SubscribeMessage(MessageHandler handler) {
			MessageHandler current = _messageHandlers;
			MessageHandler original;
			do {
				original = current;
				MessageHandler	combined = (MessageHandler)System.Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _messageHandlers, combined, original);
			} while ((object)current != (object)original);
		}
		public void UnsubscribeMessage(MessageHandler handler) {
			MessageHandler current = _messageHandlers;
			MessageHandler original;
			do {
				original = current;
				MessageHandler	updated = (MessageHandler)System.Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _messageHandlers, updated, original);
			} while ((object)current != (object)original);
		}
		/// <summary>
		/// Same MessageHandler type as _messageHandlers but a separate list: a handler added with
		/// SubscribeMessage is not in this one.
		/// </summary>
		private MessageHandler _statusHandlers;
		public void SubscribeStatus(MessageHandler handler) {
			MessageHandler current = _statusHandlers;
			MessageHandler original;
			do {
				original = current;
				MessageHandler	combined = (MessageHandler)System.Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _statusHandlers, combined, original);
			} while ((object)current != (object)original);
		}
		public void UnsubscribeStatus(MessageHandler handler) {
			MessageHandler current = _statusHandlers;
			MessageHandler original;
			do {
				original = current;
				MessageHandler	updated = (MessageHandler)System.Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _statusHandlers, updated, original);
			} while ((object)current != (object)original);
		}
		private ListCallback _listHandlers;
		public void SubscribeList(ListCallback handler) {
			ListCallback current = _listHandlers;
			ListCallback original;
			do {
				original = current;
				ListCallback	combined = (ListCallback)System.Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _listHandlers, combined, original);
			} while ((object)current != (object)original);
		}
		public void UnsubscribeList(ListCallback handler) {
			ListCallback current = _listHandlers;
			ListCallback original;
			do {
				original = current;
				ListCallback	updated = (ListCallback)System.Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _listHandlers, updated, original);
			} while ((object)current != (object)original);
		}
		// The sessions made or opened, by name; nothing is stored.
		private readonly System.Collections.Concurrent.ConcurrentDictionary<string, Session> _sessions = new System.Collections.Concurrent.ConcurrentDictionary<string, Session>();
		/// <summary>
		/// The indexer assignment replaces any session already stored under sessionName: a second
		/// call with the same name stores a fresh Session, which OpenSession returns from then on,
		/// while earlier references keep the old object. A null name throws ArgumentNullException
		/// before any setter runs.
		/// </summary>
		public ICollectorSession CreateSessionWithOptions(string sessionName, string hostName, string hostFilter = "", string filterLabel = "", long startOffset = 0L, long recordCount = 0L, CollectorMode mode = CollectorMode.Local, bool autoStart = false, bool persist = false, long timeout = 0L) {
			Session session = _sessions[sessionName] = new Session();
			// Name, host, both filters, record count and mode are copied; recordCount goes through
			// SetRecordCount, so the default 0 replaces the session's initial -1.
			session.SetSessionName(sessionName);
			session.SetHostName(hostName);
			session.SetHostFilter(hostFilter);
			session.SetFilterLabel(filterLabel);
			session.SetRecordCount(recordCount);
			session.SetCollectorMode(mode);
			return session;
		}
		/// <summary>
		/// Names are IDs, so this returns the name itself when stored: after creating "lab",
		/// ResolveSessionId("lab") gives "lab" and ResolveSessionId("x") gives null.
		/// </summary>
		public string ResolveSessionId(string sessionName) {
			return _sessions.ContainsKey(sessionName) ? sessionName : null;
		}
		public void Dispose() {}
		public bool HasPendingChanges() {
			return false;
		}
		public Seldevel.Persistence.ISessionSnapshot[] GetSnapshots() {
			return new Seldevel.Persistence.ISessionSnapshot[0];
		}
		public Seldevel.Persistence.ISessionSnapshot GetSnapshot(string sessionId) {
			return null;
		}
		public MagHubShared.SessionSyncState.ISessionSyncState[] GetSyncStates(string sessionId) {
			return new MagHubShared.SessionSyncState.ISessionSyncState[0];
		}
		public void ApplySyncState(MagHubShared.SessionSyncState.ISessionSyncState state) {}
		public Seldevel.Persistence.ISessionSnapshot[] GetSnapshotsFor(string sessionId) {
			return new Seldevel.Persistence.ISessionSnapshot[0];
		}
		public SessionQuery ImportSession(string path) {
			return new SessionQuery();
		}
		public void RemoveSession(int index) {}
		/// <summary>
		/// ToArray copies the keys at call time in no guaranteed order; later creates or deletes do
		/// not change the returned array.
		/// </summary>
		public string[] GetSessionIds() {
			return _sessions.Keys.ToArray();
		}
		/// <summary>
		/// GetOrAdd returns the stored session for a known ID, otherwise stores a new one with only
		/// its name set, leaving host and filters null and GetRecordCount at -1. Racing calls for a
		/// new ID may run the factory more than once, but one Session is kept and all callers get
		/// it.
		/// </summary>
		public ICollectorSession OpenSession(string sessionId, bool readOnly) {
			return _sessions.GetOrAdd(sessionId, id => {
				Session session = new Session();
				session.SetSessionName(id);
				return session;
			});
		}
		/// <summary>
		/// TryRemove on a missing ID does nothing; sessions callers already hold stay usable but no
		/// longer resolve by ID.
		/// </summary>
		public void DeleteSession(string sessionId) {
			_sessions.TryRemove(sessionId, out _);
		}
		public byte[] ExportSessions() {
			return new byte[0];
		}
		public Task SendSessionsAsync(System.Collections.Generic.IEnumerable<string> sessionIds, string destination) {
			return Task.CompletedTask;
		}
		public System.Threading.Tasks.Task<long> GetSessionSizeAsync(string sessionId) {
			return System.Threading.Tasks.Task.FromResult(0L);
		}
		private Seldevel.Settings.SettingStorage _settings;
		public Seldevel.Settings.SettingStorage GetSettings() {
			return this._settings;
		}
		public void SetSettings(Seldevel.Settings.SettingStorage settings) {
			this._settings = settings;
		}
		/// <summary>
		/// Reports the widest range, DateTime.MinValue to DateTime.MaxValue, for any sessionId,
		/// stored or not.
		/// </summary>
		public void GetSessionTimeRange(out System.DateTime start, out System.DateTime end, string sessionId) {
			start = DateTime.MinValue;
			end = DateTime.MaxValue;
		}
		public void SetAutoSave(bool enabled) {}
		public string GetSessionSummary(string sessionId) {
			return string.Empty;
		}
		/// <summary>
		/// Outputs are fixed: empty names and a range with both ends at default(DateTime), equal to
		/// DateTime.MinValue.
		/// </summary>
		public void ParseSessionRange(string text, out string sessionName, out string hostName, out Seldevel.Common.DateTimeRange range) {
			sessionName = string.Empty;
			hostName = string.Empty;
			range = new DateTimeRange(default(DateTime), default(DateTime));
		}
		private readonly IAlertConfigManager _alertConfigManager;
		public IAlertConfigManager AlertConfigManager {
			get { return this._alertConfigManager; }
		}
		private readonly ISquadManager _squadManager;
		public ISquadManager SquadManager {
			get { return this._squadManager; }
		}
	}
}
