/*
 * Abstract base for a session. It holds a timing window, display and general settings, two column
 * samples that only subclasses can set, and an elapsed value whose changes are pushed to
 * subscribers. Subclasses supply the name, interval, collector lookup and session state, and may
 * override Dispose. Elapsed handlers are added and removed with lock-free compare-and-swap loops,
 * so several threads can subscribe at once.
 */
using System;
using System.Threading;
using ErrorReporting;
using Seldevel.Controller;
using Seldevel.Settings;

namespace Events {
    public abstract class SessionBase : IDisposable {
        public readonly TimeWindow Timer;

        public DisplaySettings Display;

        protected Seldevel.Controller.IPingServer pingServer;

        /// <summary>
        /// -1 means Advance has not been called yet.
        /// </summary>
        long _elapsed = -1;

        private ColumnDefList _primarySample;

        private ColumnDefList _secondarySample;

        private GeneralSettings _generalSettings;

        System.Action<long> _elapsedChanged;

        private bool _isRunning;

        private event Archive.ErrorHandler ErrorRaised;

        public abstract bool TryGetCollector(string id, out Seldevel.Controller.ICollector collector);

        public abstract string GetName();
        public abstract void SetName(string name);
        public abstract TimeSpan GetInterval();
        public abstract void SetInterval(TimeSpan interval);
        public abstract HostRegistry GetSessionState();


        protected abstract void SetSessionState(HostRegistry state);

        /// <summary>
        /// The running flag starts as true, and the general settings are stored through the public
        /// setter.
        /// </summary>
        public SessionBase(IPingServer pingServer, DisplaySettings displaySettings, GeneralSettings generalSettings) {
            this.pingServer = pingServer;
            Timer = new TimeWindow();
            this._isRunning = true;
            Display = displaySettings;
            this.SetGeneralSettings(generalSettings);
        }

        public ColumnDefList GetPrimarySample() {
            return _primarySample;
        }

        protected void SetPrimarySample(ColumnDefList sample) {
            _primarySample = sample;
        }

        public ColumnDefList GetSecondarySample() {
            return _secondarySample;
        }

        protected void SetSecondarySample(ColumnDefList sample) {
            _secondarySample = sample;
        }

        public GeneralSettings GetGeneralSettings() {
            return _generalSettings;
        }

        public void SetGeneralSettings(GeneralSettings generalSettings) {
            _generalSettings = generalSettings;
        }

        public void AddErrorHandler(Archive.ErrorHandler handler) {
            ErrorRaised += handler;
        }

        public void RemoveErrorHandler(Archive.ErrorHandler handler) {
            ErrorRaised -= handler;
        }

        public bool IsRunning() {
            return _isRunning;
        }

        public long GetElapsed() {
            return _elapsed;
        }

        /// <summary>
        /// Stores the given value as the elapsed value, then notifies elapsed subscribers
        /// synchronously with that same value. For example, Advance(500) makes GetElapsed return
        /// 500 before any handler runs.
        /// </summary>
        public void Advance(long interval) {
            _elapsed = interval;
            _elapsedChanged?.Invoke(_elapsed);
        }

        /// <summary>
        /// Delegates are immutable, so Combine builds a new list. CompareExchange installs that
        /// list only if the field still holds the snapshot it was built from. Otherwise the
        /// returned newer value becomes the snapshot and the loop retries, so a concurrent add or
        /// remove is not lost.
        /// </summary>
        public void AddElapsedHandler(Action<long> action) {
            Action<long> intervalChanged = this._elapsedChanged;
            Action<long> combined;
            do {
                combined = intervalChanged;
                var comparand = (Action<long>)Delegate.Combine(combined, action);
                intervalChanged = Interlocked.CompareExchange(ref this._elapsedChanged, comparand, combined);
            }
            while(intervalChanged != combined);
        }
        /// <summary>
        /// Uses the same retry loop as AddElapsedHandler. Removing a handler that was never added
        /// leaves the list as it was.
        /// </summary>
        public void RemoveElapsedHandler(Action<long> action) {
            Action<long> local = this._elapsedChanged;
            Action<long> combined;
            do {
                combined = local;
                var comparand = (Action<long>)Delegate.Remove(combined, action);
                local = Interlocked.CompareExchange(ref this._elapsedChanged, comparand, combined);
            }
            while(local != combined);
        }

        /// <summary>
        /// Does nothing when no error handler is subscribed.
        /// </summary>
        protected void RaiseError(System.Exception exception) {
            if(this.ErrorRaised != null) {
                this.ErrorRaised(exception);
            }
        }
        public virtual void Dispose() {

        }

    }
}
