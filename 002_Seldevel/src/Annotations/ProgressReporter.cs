/*
 * Collects progress, status and error reports for a background operation and passes them to
 * subscribed listeners. The four events are private and reachable only through paired add and
 * remove methods. Callers store the running task and the percent value, and all of them share one
 * cancellation source. ReportProgress also keeps the latest status message as the label.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Archive;
using Events;
using Seldevel.Model;

namespace Annotations {
    public class ProgressReporter : IEventHub {
        private int _percentComplete;

        /// <summary>
        /// Null until SetRunningTask is called. StartAsync only returns this value and starts
        /// nothing.
        /// </summary>
        private Task _runningTask;

        private string _label;

        /// <summary>
        /// Created once per reporter, so every caller of GetCancellationSource gets the same
        /// source.
        /// </summary>
        private CancellationTokenSource _cancellation = new CancellationTokenSource();

        private event ProgressChangedHandler ProgressChanged;

        private event LogMessageHandler MessageReceived;

        private event Events.ErrorHandler ErrorOccurred;

        private event StatusTextHandler StatusChanged;

        /// <summary>
        /// Returns the value stored by SetPercentComplete, which is the only method here that
        /// changes it.
        /// </summary>
        public int GetActiveCount() {
            return _percentComplete;
        }

        public void SetPercentComplete(int percentComplete) {
            _percentComplete = percentComplete;
        }

        public Task StartAsync() {
            return _runningTask;
        }

        public void SetRunningTask(Task task) {
            _runningTask = task;
        }

        public void AddProgressListener(ProgressChangedHandler handler) {
            ProgressChanged += handler;
        }

        public void RemoveProgressListener(ProgressChangedHandler handler) {
            ProgressChanged -= handler;
        }

        public void AddMessageListener(LogMessageHandler handler) {
            MessageReceived += handler;
        }

        public void RemoveMessageListener(LogMessageHandler handler) {
            MessageReceived -= handler;
        }

        public void AddErrorListener(Events.ErrorHandler handler) {
            ErrorOccurred += handler;
        }

        public void RemoveErrorListener(Events.ErrorHandler handler) {
            ErrorOccurred -= handler;
        }

        public void AddStatusListener(StatusTextHandler handler) {
            StatusChanged += handler;
        }

        public void RemoveStatusListener(StatusTextHandler handler) {
            StatusChanged -= handler;
        }

        public CancellationTokenSource GetCancellationSource() {
            return _cancellation;
        }

        public string GetLabel() {
            return _label;
        }

        /// <summary>
        /// A non-null StatusMessage is stored as the label and sent to message listeners before
        /// progress listeners run, so a progress handler that calls GetLabel already sees the new
        /// text. Each ?.Invoke does nothing when no listener is subscribed.
        /// </summary>
        public void ReportProgress(IProgressChangedEventArgs args) {
            if (args.StatusMessage != null) {
                _label = args.StatusMessage;
                MessageReceived?.Invoke(args.StatusMessage);
            }
            ProgressChanged?.Invoke(args);
        }

        public void ReportStatus(string message) {
            StatusChanged?.Invoke(message);
        }

        public void ReportError(string message, Exception exception) {
            ErrorOccurred?.Invoke(message, exception);
        }
    }
}
