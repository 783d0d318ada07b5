/*
 * Guards a sample set with a monitor lock on the set itself, given up after one minute, and
 * reports slow waits and long holds to shared listeners. AcquireLock records the operation name
 * and arguments that ReleaseLock later logs, so each acquire must be paired with a release on the
 * same thread. BeginOperation returns a releaser whose Dispose does that release, for use in a
 * using block. The set also keeps a timeline of entries, and each change to it recomputes the
 * first and last sample times.
 */
using System;
using System.Threading;
using Utils;
using System.Diagnostics;
using System.Collections.Immutable;
using System.Linq;


namespace ErrorReporting {
    /// <summary>
    /// Dispose releases the owner's lock; the set stores one instance and returns it from every
    /// BeginOperation.
    /// </summary>
    internal readonly struct LockReleaser : IDisposable {
        private readonly MonitoredSampleSet owner;

        public LockReleaser(MonitoredSampleSet owner) {
            this.owner = owner;
        }

        public void Dispose() {
            owner.ReleaseLock ();
        }
    }

    public class MonitoredSampleSet {
        private readonly LockReleaser releaser;
        private static LogFormatHandler slowOperationHandler;

        private readonly TimeSpan lockTimeout = TimeSpan.FromMinutes(1);
        private readonly TimeSpan slowWaitThreshold = TimeSpan.FromMilliseconds(100);
        private readonly TimeSpan slowHoldThreshold = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// MaxValue and MinValue mark an empty timeline, so tests such as start &gt;
        /// FirstSampleTime are false while it is empty.
        /// </summary>
        private DateTime firstSampleTime = DateTime.MaxValue;
        private DateTime lastSampleTime = DateTime.MinValue;

        private string operationName;
        private object[] operationArgs;
        private Stopwatch holdWatch;
        private readonly AlertClient.CallSession session;
        private Caching.EntryCache sampleStore;
        private Caching.TimedEntryIndex timeline = new Caching.TimedEntryIndex();
        private App.Metrics.SampleList sampleList = new App.Metrics.SampleList();

        /// <summary>
        /// Each attempt combines the handler with the value last read and stores the result only if
        /// the field still holds that value. Otherwise it retries from the value CompareExchange
        /// returned, so concurrent adds are not lost.
        /// </summary>
        public static void AddSlowOperationListener(LogFormatHandler handler) {
            LogFormatHandler current;
            LogFormatHandler previous = slowOperationHandler;
            do {
                current = previous;
                LogFormatHandler combined = (LogFormatHandler)Delegate.Combine (current, handler);
                previous = Interlocked.CompareExchange (ref slowOperationHandler, combined, current);
            } while (!ReferenceEquals (previous, current));
        }

        /// <summary>
        /// Same retry loop as the add, using Delegate.Remove.
        /// </summary>
        public static void RemoveSlowOperationListener(LogFormatHandler handler) {
            LogFormatHandler current;
            LogFormatHandler previous = slowOperationHandler;
            do {
                current = previous;
                LogFormatHandler remaining = (LogFormatHandler)Delegate.Remove (current, handler);
                previous = Interlocked.CompareExchange (ref slowOperationHandler, remaining, current);
            } while (!ReferenceEquals (previous, current));
        }

        public IDisposable BeginOperation(string operation, params object[] args) { this.AcquireLock(operation, args); return releaser; }
        public void AcquireLock(string operation, params object[] args) {
            Stopwatch waitWatch = null;
            // Wait time is measured only when there is a session, a listener and an operation
            // name.
            if (session != null && slowOperationHandler != null && !string.IsNullOrEmpty (operation)) {
                waitWatch = Stopwatch.StartNew ();
            }
            // On timeout nothing is recorded, and the exception carries the operation name when
            // one was given.
            if (!Monitor.TryEnter (this, lockTimeout)) {
                if (!string.IsNullOrEmpty (operation)) {
                    throw new LockTimeoutException(operation);
                } else {
                    throw new LockTimeoutException();
                }
            }

            operationName = operation;
            operationArgs = args;
            if (waitWatch != null) {
                waitWatch.Stop ();
                // A wait over 100 ms is logged with the caller's args, then the session ID or a
                // fallback text, then the elapsed milliseconds.
                if (waitWatch.Elapsed.TotalMilliseconds > slowWaitThreshold.TotalMilliseconds) {
                    object[] logArgs = ImmutableList.ToImmutableList (args).AddRange(new object[] {
                        session?.SessionID ?? aka.Messages2.eD(),
                        waitWatch.Elapsed.TotalMilliseconds
                    }).ToArray();
                    slowOperationHandler?.Invoke (operation + aka.Messages2.ed(), logArgs);
                }
            }

            // Hold time runs from here until ReleaseLock, again only with a session and an
            // operation name.
            if (session != null && !string.IsNullOrEmpty (operation)) {
                holdWatch = Stopwatch.StartNew ();
            }
        }

        
        public void ReleaseLock() {
            // Long holds are reported, and the recorded operation cleared, only if hold timing was
            // started; the monitor is exited in every case.
            if (session != null && holdWatch != null) {
                holdWatch.Stop();
                if (holdWatch.Elapsed > slowHoldThreshold) {
                    object[] logArgs = ImmutableList.ToImmutableList (operationArgs).AddRange (new object[] {
                        session?.SessionID ?? aka.Messages2.eD(),
                        holdWatch.Elapsed.TotalMilliseconds
                    }).ToArray ();
                    slowOperationHandler?.Invoke (operationName + aka.Messages2.eE (), logArgs);
                }

                holdWatch = null;
                operationName = null;
                operationArgs = null;
            }

            Monitor.Exit (this);
        }

        public DateTime FirstSampleTime { get { return firstSampleTime; } }

        public DateTime LastSampleTime { get { return lastSampleTime; } }

        public Caching.EntryCache SampleStore { get { return sampleStore; } private set { sampleStore = value; } }

        public Caching.TimedEntryIndex Timeline { get { return timeline; } private set { timeline = value; } }

        public App.Metrics.SampleList SampleList { get { return sampleList; } private set { sampleList = value; } }

        public CommentList Comments { get; } = new CommentList();
        
        public MonitoredSampleSet(AlertClient.CallSession session) {
            this.session = session;
            this.SampleStore = new Caching.EntryCache();
            this.releaser = new LockReleaser(this);
            
            // Keeps FirstSampleTime and LastSampleTime in step with the timeline's first and last
            // keys.
            this.Timeline.CollectionChanged += new EventHandler<System.Collections.Specialized.NotifyCollectionChangedAction>(this.OnTimelineChanged); // Collection Change
        }
        
        private void OnTimelineChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedAction action) {
            if (this.Timeline.Count == 0) {
                firstSampleTime = DateTime.MaxValue;
                lastSampleTime = DateTime.MinValue;
                return;
            }

            firstSampleTime = this.Timeline.Keys.FirstOrDefault();
            lastSampleTime = this.Timeline.Keys.LastOrDefault();
        }

        public void Reset() {
            this.Timeline.Clear();
            this.SampleStore.Clear ();
        }
    }
}
