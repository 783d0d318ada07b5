/*
 * Keeps per-session settings in plain fields and lets callers add and remove handlers on four
 * separate multicast delegate lists without locks. Most setters store a value that the matching
 * getter returns, but the record count and the monitoring session ID share one field. Every
 * subscribe and unsubscribe method uses the same compare-and-swap loop, so concurrent changes to
 * one list are not lost. The remaining ICollectorSession members ignore their arguments and return
 * fixed results such as false, zero, null, empty collections or the current clock, and
 * GetController throws.
 */
using System;
using Seldevel.Persistence;
using Seldevel.Controller;
using App.Metrics;
using Caching;
using AlertClient;
using IcmpSockets;
using Utils;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using ErrorReporting;

namespace Annotations {
	public class Session : ICollectorSession {
		/// <summary>
		/// Starts at -1, so GetRecordCount returns -1 until SetRecordCount runs;
		/// SessionManager.CreateSessionWithOptions always sets it, to 0 by default.
		/// </summary>
		private long _monitoringSessionID = -1;
		private long _startOffset;
		/// <summary>
		/// Both the record-count accessors and this private property read and write
		/// _monitoringSessionID, so they are one value.
		/// </summary>
		private long MonitoringSessionId {
			get {
				return this._monitoringSessionID;
			}
			set {
				this._monitoringSessionID = value;
			}
		}
		/// <summary>
		/// Example: after SetRecordCount(25) this returns 25, the same value MonitoringSessionId
		/// holds.
		/// </summary>
		public long GetRecordCount() {
			return MonitoringSessionId;
		}
		private void SetMonitoringSessionId(long value) {
			MonitoringSessionId = value;
		}
		public long GetStartOffset() {
			return _startOffset;
		}
		public void SetRecordCount(long value) {
			MonitoringSessionId = value;
		}
		private CollectorMode _collectorMode;
		/// <summary>
		/// Defaults to PersistLocally until SetPersistenceMode runs; the collector and dynamic DNS
		/// modes start at their enum's 0 value.
		/// </summary>
		private SessionPersistenceMode _persistenceMode = SessionPersistenceMode.PersistLocally;
		private DynamicDnsMode _dynamicDnsMode;
		public Seldevel.Persistence.SessionPersistenceMode GetPersistenceMode() {
			return _persistenceMode;
		}
		public CollectorMode GetCollectorMode() {
			return _collectorMode;
		}
		public void SetCollectorMode(CollectorMode mode) {
			_collectorMode = mode;
		}
		/// <summary>
		/// Null while nobody is subscribed; delegates are immutable, so each change replaces the
		/// whole list instead of editing it.
		/// </summary>
		private System.Action _recordHandlers;
		/// <summary>
		/// Reads the list, builds a combined copy and installs it with CompareExchange only if the
		/// field still holds what was read; otherwise CompareExchange returns the newer list and
		/// the loop retries. The object casts make the loop test a reference check, since delegate
		/// == compares invocation lists. Adding the same handler twice makes it run twice.
		/// </summary>
		public void SubscribeRecord(System.Action handler) {
			System.Action current = _recordHandlers;
			System.Action original;
			do {
				original = current;
				System.Action	combined = (System.Action)System.Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _recordHandlers, combined, original);
			} while ((object)current != (object)original);
		}
		/// <summary>
		/// Delegate.Remove drops the last occurrence of handler; an unknown handler leaves the list
		/// unchanged, and removing the only one leaves null.
		/// </summary>
		public void UnsubscribeRecord(System.Action handler) {
			System.Action current = _recordHandlers;
			System.Action original;
			do {
				original = current;
				System.Action	updated = (System.Action)System.Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _recordHandlers, updated, original);
			} while ((object)current != (object)original);
		}
		private CompletionHandler _completionHandlers;
		/// <summary>
		/// Completion and status lists use the identical loop, each on its own field.
		/// </summary>
		public void SubscribeCompletion(CompletionHandler handler) {
			CompletionHandler current = _completionHandlers;
			CompletionHandler original;
			do {
				original = current;
				CompletionHandler	combined = (CompletionHandler)System.Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _completionHandlers, combined, original);
			} while ((object)current != (object)original);
		}
		public void UnsubscribeCompletion(CompletionHandler handler) {
			CompletionHandler current = _completionHandlers;
			CompletionHandler original;
			do {
				original = current;
				CompletionHandler	updated = (CompletionHandler)System.Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _completionHandlers, updated, original);
			} while ((object)current != (object)original);
		}
		private ReadyHandler _statusHandlers;
		public void AddStatusHandler(ReadyHandler handler) {
			ReadyHandler current = _statusHandlers;
			ReadyHandler original;
			do {
				original = current;
				ReadyHandler	combined = (ReadyHandler)System.Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _statusHandlers, combined, original);
			} while ((object)current != (object)original);
		}
		public void RemoveStatusHandler(ReadyHandler handler) {
			ReadyHandler current = _statusHandlers;
			ReadyHandler original;
			do {
				original = current;
				ReadyHandler	updated = (ReadyHandler)System.Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _statusHandlers, updated, original);
			} while ((object)current != (object)original);
		}
		/// <summary>
		/// TimedEntry subscribers are kept apart from _recordHandlers; the SubscribeRecord overload
		/// chosen by the handler's type decides which field changes, so a one-parameter lambda
		/// lands here.
		/// </summary>
		private System.Action<TimedEntry> _entryHandlers;
		public void SubscribeRecord(System.Action<TimedEntry> handler) {
			System.Action<TimedEntry> current = _entryHandlers;
			System.Action<TimedEntry> original;
			do {
				original = current;
				System.Action<TimedEntry>	combined = (System.Action<TimedEntry>)System.Delegate.Combine(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _entryHandlers, combined, original);
			} while ((object)current != (object)original);
		}
		public void UnsubscribeRecord(System.Action<TimedEntry> handler) {
			System.Action<TimedEntry> current = _entryHandlers;
			System.Action<TimedEntry> original;
			do {
				original = current;
				System.Action<TimedEntry>	updated = (System.Action<TimedEntry>)System.Delegate.Remove(original, handler);
				current = System.Threading.Interlocked.CompareExchange(ref _entryHandlers, updated, original);
			} while ((object)current != (object)original);
		}
		public Seldevel.Controller.DynamicDnsMode GetDynamicDnsMode() {
			return _dynamicDnsMode;
		}
		/// <summary>
		/// Hop limit, running and paused state are constants here: 0, false and false.
		/// </summary>
		public int GetHopLimit() {
			return 0;
		}
		public bool GetIsRunning() {
			return false;
		}
		public void SetDynamicDnsMode(DynamicDnsMode mode) {
			_dynamicDnsMode = mode;
		}
		public void ApplyAutoRefresh(bool enabled) {}
		public bool GetIsPaused() {
			return false;
		}
		/// <summary>
		/// These recording and navigation members accept their arguments and leave every field
		/// unchanged.
		/// </summary>
		public void UpdateProgress(MonitoredSampleSet sampleSet, Hosts hosts, ProgressInfo progress) {}
		public void RecordHop(CachedEntry entry, MonitoredSampleSet sampleSet, Hosts hosts) {}
		public void RecordEvent(NetworkHost host, MonitoredSampleSet sampleSet, Hosts hosts) {}
		public void AddSample(TimedEntry entry, MonitoredSampleSet sampleSet, Hosts hosts) {}
		public void RecordSample(TimedEntry entry, MonitoredSampleSet sampleSet, Hosts hosts, long sequence) {}
		public void SkipTo(long position) {}
		/// <summary>
		/// GetHop and GetHopAt return null, so callers must check before use.
		/// </summary>
		public CachedEntry GetHop(MonitoredSampleSet sampleSet, Hosts hosts, long sequence) {
			return null;
		}
		/// <summary>
		/// start and end come from two separate reads of Clock.UtcNow, so they need not be equal.
		/// </summary>
		public void GetTimeRange(MonitoredSampleSet sampleSet, Hosts hosts, out System.DateTime start, out System.DateTime end) {
			start = Clock.UtcNow;
			end = Clock.UtcNow;
		}
		public void ClearHost(MonitoredSampleSet sampleSet, Hosts hosts) {}
		public void ExportHops(MonitoredSampleSet sampleSet, Hosts hosts, System.DateTime start, System.DateTime end, int offset, int count) {}
		public void Flush() {}
		private string _sessionName;
		public string GetSessionName() {
			return _sessionName;
		}
		public void SetSessionName(string name) {
			_sessionName = name;
		}
		private string _filterLabel;
		/// <summary>
		/// Reads _hostFilter, declared below with SetHostFilter, not _filterLabel above; the two
		/// strings are independent.
		/// </summary>
		public string GetHostFilter() {
			return _hostFilter;
		}
		public void SetFilterLabel(string label) {
			_filterLabel = label;
		}
		private long _endOffset;
		public long GetEndOffset() {
			return _endOffset;
		}
		public void SetEndOffset(long offset) {
			_endOffset = offset;
		}
		private string _hostFilter;
		public string GetFilterLabel() {
			return _filterLabel;
		}
		public void SetHostFilter(string filter) {
			_hostFilter = filter;
		}
		private string _hostName;
		public string GetHostName() {
			return _hostName;
		}
		public void SetHostName(string hostName) {
			_hostName = hostName;
		}
		private System.DateTime _createdAt;
		public System.DateTime GetCreatedAt() {
			return _createdAt;
		}
		public void SetCreatedAt(System.DateTime createdAt) {
			_createdAt = createdAt;
		}
		private System.DateTime _updatedAt;
		public System.DateTime GetUpdatedAt() {
			return _updatedAt;
		}
		public void SetUpdatedAt(System.DateTime updatedAt) {
			_updatedAt = updatedAt;
		}
		private NetworkHost _record;
		public NetworkHost GetRecord() {
			return _record;
		}
		public void SetRecord(NetworkHost record) {
			_record = record;
		}
		public void Pause() {}
		public void ApplyFilter(Comment comment) {}
		public void DeleteRecord(int id) {}
		public void SetTimeout(int timeout) {}
		public void Attach(NetworkHost host) {}
		public void SetPersistenceMode(Seldevel.Persistence.SessionPersistenceMode mode) {
			_persistenceMode = mode;
		}
		public void CopyHops(MonitoredSampleSet sampleSet, Hosts hosts, System.DateTime start, System.DateTime end) {}
		public void AddRetry(MonitoredSampleSet sampleSet, System.DateTime time, int count) {}
		public void Start() {}
		public CachedEntry GetHopAt(MonitoredSampleSet sampleSet, Hosts hosts, System.DateTime time) {
			return null;
		}
		/// <summary>
		/// Queries return a new empty list or array on each call, so callers can iterate or modify
		/// the result without a null check or any effect on the session.
		/// </summary>
		public System.Collections.Generic.List<TimedEntry> GetSamplesInRange(MonitoredSampleSet sampleSet, Hosts hosts, System.DateTime start, System.DateTime end) {
			return new System.Collections.Generic.List<TimedEntry>();
		}
		public TimedEntry[] GetSamples(MonitoredSampleSet sampleSet, Hosts hosts, long start, long end, int count) {
			return new TimedEntry[0];
		}
		public System.Collections.Generic.List<CachedEntry> GetHops(MonitoredSampleSet sampleSet, Hosts hosts, int count) {
			return new System.Collections.Generic.List<CachedEntry>();
		}
		public void RemoveHost(Hosts hosts) {}
		public bool TryAddHost(MonitoredSampleSet sampleSet, Hosts hosts, bool notify = true) {
			return true;
		}
		/// <summary>
		/// Throws InvalidOperationException on every call; code that needs a controller cannot get
		/// one from this type.
		/// </summary>
		public ITraceController GetController() {
			throw new System.InvalidOperationException();
		}
		public void Refresh() {}
		public void AssignHosts(Hosts hosts) {}
		public void RecordException(long sequence, ExceptionBundle bundle) {}
		public System.Collections.Generic.List<ExceptionBundle> GetExceptions() {
			return new System.Collections.Generic.List<ExceptionBundle>();
		}
		public void ClearExceptions() {}
		public void Dismiss(long sequence) {}
		/// <summary>
		/// Returns false, and GetExceptions a new empty list, no matter how many times
		/// RecordException was called.
		/// </summary>
		public bool GetHasErrors() {
			return false;
		}
		public void Rename(string name) {}
		public void SetRange(string name, long start, long end) {}
		public bool HasHops(MonitoredSampleSet sampleSet, System.DateTime start, System.DateTime end) {
			return false;
		}
		public bool HasHop(MonitoredSampleSet sampleSet, long sequence) {
			return false;
		}
		/// <summary>
		/// Returns 0, independent of the count stored through SetRecordCount.
		/// </summary>
		public long GetTotalCount() {
			return 0;
		}
	}
}
