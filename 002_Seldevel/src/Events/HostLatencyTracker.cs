/*
 * Keeps one host's latency history as tick-keyed buckets and turns it into per-slice display rows
 * and a latency axis for a window that ends at a chosen time. Changes to the window span, end time
 * or resolution raise WindowChanged, which Initialize wires to wake a long-running worker. The
 * worker snapshots the view state (through the scheduler when one is set, with a six-second
 * limit), compares it with the last loaded snapshot and asks the collector for the requested
 * bucket range. LoadBuckets merges that data into the shared bucket series under a lock on its
 * bucket collection, and CaptureState, BuildRows and TrimSamplesFrom take the same lock. BuildRows
 * also moves the stored latency ceiling, which BuildAxis turns into gridline positions; call
 * Initialize before SubscribeHostEvents and StartWorker, and Dispose to unhook handlers and stop
 * the worker.
 */
using aka;
using Archive;
using Caching;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Utils;
namespace Events
{
    /// <summary>
    /// Without Dispose, the worker ends only when the collector is found closed at a wake-up or
    /// when a poll throws.
    /// </summary>
    public class HostLatencyTracker : IDisposable
    {
        public delegate void BusyChangedHandler(bool isLoading);
        public delegate void BucketsUpdatedHandler(int index);
        public delegate void LatencyChangedHandler(float maxLatency);
        public delegate void TimestampChangedHandler(DateTime date);

        /// <summary>
        /// When LatencySource is set, GetLatency uses it instead of the stored ceiling, so
        /// BuildAxis scales to whatever it returns.
        /// </summary>
        public delegate float LatencyProvider(HostLatencyTracker hop);
        public delegate void WindowChangedHandler(HostLatencyTracker hop, DateTime date, TimeSpan timeSpan);
        public delegate void EndTimeChangedHandler(DateTime name);
        public delegate void HostPositionChangedHandler(int id, IHost host);

        /// <summary>
        /// Snapshot of the view parameters and of the loaded bucket range, taken by CaptureState
        /// and updated by LoadBuckets; PollBuckets compares it with the previous snapshot and skips
        /// reloading when nothing differs. SampleCount and PeakCount hold the first and last bucket
        /// keys in ticks (long.MinValue when empty), IsStale holds the collect predicate and
        /// IsPaused the display predicate.
        /// </summary>
        public class SeriesState
        {
            private long sampleCount;
            private long peakCount;
            private long windowStartTicks;
            private long windowEndTicks;
            private long periodTicks;
            private long earliestTicks;
            private long latestTicks;
            private int resolution;
            private TimeSpan window;
            private bool isStale;
            private bool isPaused;

            public long GetSampleCount()
            {
                return sampleCount;
            }

            public void SetSampleCount(long value)
            {
                sampleCount = value;
            }

            public long GetPeakCount()
            {
                return peakCount;
            }

            public void SetPeakCount(long value)
            {
                peakCount = value;
            }

            public long GetWindowStartTicks()
            {
                return windowStartTicks;
            }

            public void SetWindowStartTicks(long value)
            {
                windowStartTicks = value;
            }

            public long GetWindowEndTicks()
            {
                return windowEndTicks;
            }

            public void SetWindowEndTicks(long value)
            {
                windowEndTicks = value;
            }

            public long GetPeriodTicks()
            {
                return periodTicks;
            }

            public void SetPeriodTicks(long value)
            {
                periodTicks = value;
            }

            public long GetEarliestTicks()
            {
                return earliestTicks;
            }

            public void SetEarliestTicks(long value)
            {
                earliestTicks = value;
            }

            public long GetLatestTicks()
            {
                return latestTicks;
            }

            public void SetLatestTicks(long value)
            {
                latestTicks = value;
            }

            public int GetResolution()
            {
                return resolution;
            }

            public void SetResolution(int value)
            {
                resolution = value;
            }

            public TimeSpan GetWindow()
            {
                return window;
            }

            public void SetWindow(TimeSpan value)
            {
                window = value;
            }

            public bool GetIsStale()
            {
                return isStale;
            }

            public void SetIsStale(bool value)
            {
                isStale = value;
            }

            public bool GetIsPaused()
            {
                return isPaused;
            }

            public void SetIsPaused(bool value)
            {
                isPaused = value;
            }

            /// <summary>
            /// Field-by-field inequality over every stored value except the TimeSpan window; any
            /// single difference, including the first or last bucket key moving, counts as a
            /// change. other must not be null.
            /// </summary>
            public bool HasChanged(SeriesState other)
            {
                return this.GetSampleCount() != other.GetSampleCount() ||
                       this.GetPeakCount() != other.GetPeakCount() ||
                       this.GetWindowStartTicks() != other.GetWindowStartTicks() ||
                       this.GetWindowEndTicks() != other.GetWindowEndTicks() ||
                       this.GetPeriodTicks() != other.GetPeriodTicks() ||
                       this.GetEarliestTicks() != other.GetEarliestTicks() ||
                       this.GetLatestTicks() != other.GetLatestTicks() ||
                       this.GetResolution() != other.GetResolution() ||
                       this.GetIsStale() != other.GetIsStale() ||
                       GetIsPaused() != other.GetIsPaused();
            }
        }

        /// <summary>
        /// Result of BuildAxis: gridline positions, the value step between lines, and a unit text
        /// that the constructor sets from Messages2.HJ and BuildAxis replaces only for steps with a
        /// negative magnitude.
        /// </summary>
        public class AxisScale
        {
            public AxisScale()
            {
                SetUnit(Messages2.HJ());
            }

            private List<float> gridLines;
            private float gridStep;
            private string unit;

            public List<float> GetGridLines()
            {
                return gridLines;
            }

            public void SetGridLines(List<float> value)
            {
                gridLines = value;
            }

            public float GetGridStep()
            {
                return gridStep;
            }

            public void SetGridStep(float value)
            {
                gridStep = value;
            }

            public string GetUnit()
            {
                return unit;
            }

            public void SetUnit(string value)
            {
                unit = value;
            }
        }

        private int position;
        /// <summary>
        /// Span of the displayed window; together with startTime it fixes the window start as
        /// startTime minus window.
        /// </summary>
        private TimeSpan window;
        /// <summary>
        /// End of the displayed window despite its name; zero or fewer ticks mean unset, and
        /// GetStartTime then reads the current UTC clock instead.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Bounds of the available data; ClampTimestamp keeps the window end at or before
        /// latestTime and the window start no earlier than earliestTime minus a fifth of the
        /// window.
        /// </summary>
        private DateTime latestTime;
        private DateTime earliestTime;
        /// <summary>
        /// Rounded latency ceiling set by BuildRows; Initialize seeds it with -1 so the first
        /// positive maximum always replaces it.
        /// </summary>
        private float latency;
        /// <summary>
        /// Row array reused by BuildRows between calls and reallocated only when resolution + 2
        /// changes, so rows returned earlier are overwritten by the next call.
        /// </summary>
        private ScanStatistics[] rows;
        /// <summary>
        /// Guards StartWorker so one worker task is started per instance; nothing in the class
        /// clears it.
        /// </summary>
        private bool hasStarted;
        private aP presenter;
        private DelayedActionHandler scheduler;
        public LatencyProvider LatencySource;
        private ICollector collector;
        /// <summary>
        /// Shared TimeWindow whose Mode, IsActive and ResolvedEnd this tracker writes
        /// (ActivateIfPending, RequestRefresh) and whose EndTime, Span, Reference and AnchorTime
        /// seed the fields in Initialize.
        /// </summary>
        private TimeWindow state;
        private IHost host;
        private string displayLabel;
        private LicenseStatusMode licenseStatus;
        private Func<bool> collectPredicate;
        private Func<bool> displayPredicate;
        private bool isActive;
        private IHostEvents hostEvents;
        private AxisScale axis;

        /// <summary>
        /// Last preferred name seen by RefreshPreferredName; because it starts empty, a host whose
        /// preferred name is not empty raises one HostPositionChanged on the first refresh.
        /// </summary>
        private string preferredName = string.Empty;
        /// <summary>
        /// -1 marks the resolution as unset: PollBuckets does nothing until SetResolution stores a
        /// positive value.
        /// </summary>
        private int resolution = -1;
        /// <summary>
        /// Loaded buckets keyed by tick time; the trimming loops treat Keys[0] as the smallest key.
        /// Its Buckets collection is also the lock object for every access to the series.
        /// </summary>
        private BucketSeries series = new BucketSeries();
        private IList<IComment> comments = new List<IComment>();
        /// <summary>
        /// Starts true so the first comment lookup loads from the collector; SetCollector and
        /// CommentsChangedSink set it again.
        /// </summary>
        private bool commentsDirty = true;
        /// <summary>
        /// Snapshot from the last poll; PollBuckets compares each new capture against it.
        /// </summary>
        private SeriesState currentState = new SeriesState();
        /// <summary>
        /// Created signalled, so the worker's first WaitOne passes at once and it loads
        /// immediately; as an AutoResetEvent, several Set calls before the worker wakes result in a
        /// single poll.
        /// </summary>
        private AutoResetEvent workerSignal = new AutoResetEvent(true);
        /// <summary>
        /// Cancelled only by Dispose; the worker checks it after each wake-up.
        /// </summary>
        private CancellationTokenSource cancellation = new CancellationTokenSource();
        /// <summary>
        /// NaN start values make the first BuildAxis comparison fail, since NaN equals nothing, so
        /// the axis is always computed on the first call.
        /// </summary>
        private float r_latencyMax = float.NaN;
        private double r_maxTicks = double.NaN;

        private event ErrorHandler Faulted;
        private event BusyChangedHandler BusyChanged;
        private event Action Flushed;
        private event BucketsUpdatedHandler BucketsUpdated;
        private event WindowChangedHandler WindowChanged;
        private event LatencyChangedHandler LatencyChanged;
        private event EndTimeChangedHandler EndTimeChanged;
        private event TimestampChangedHandler TimestampChanged;
        private event EventHandler<ushort> PositionChanged;
        private event Action Stopped;
        private event HostPositionChangedHandler HostPositionChanged;
        private event Action<HostLatencyTracker> Ready;
        private event Action<HostLatencyTracker> ActiveChanged;
        private event Action<HostLatencyTracker> HideRequested;

        public aP GetPresenter()
        {
            return presenter;
        }

        private void SetPresenter(aP value)
        {
            presenter = value;
        }

        public DelayedActionHandler GetScheduler()
        {
            return scheduler;
        }

        public void SetScheduler(DelayedActionHandler value)
        {
            scheduler = value;
        }

        public void AddFaulted(ErrorHandler handler)
        {
            Faulted += handler;
        }

        public void RemoveFaulted(ErrorHandler handler)
        {
            Faulted -= handler;
        }

        public void AddBusyChanged(BusyChangedHandler handler)
        {
            BusyChanged += handler;
        }

        public void RemoveBusyChanged(BusyChangedHandler handler)
        {
            BusyChanged -= handler;
        }

        public void AddFlushed(Action handler)
        {
            Flushed += handler;
        }

        public void RemoveFlushed(Action handler)
        {
            Flushed -= handler;
        }

        public void AddBucketsUpdated(BucketsUpdatedHandler handler)
        {
            BucketsUpdated += handler;
        }

        public void RemoveBucketsUpdated(BucketsUpdatedHandler handler)
        {
            BucketsUpdated -= handler;
        }

        public void AddWindowChanged(WindowChangedHandler handler)
        {
            WindowChanged += handler;
        }

        public void RemoveWindowChanged(WindowChangedHandler handler)
        {
            WindowChanged -= handler;
        }

        public void AddLatencyChanged(LatencyChangedHandler handler)
        {
            LatencyChanged += handler;
        }

        public void RemoveLatencyChanged(LatencyChangedHandler handler)
        {
            LatencyChanged -= handler;
        }

        public void AddEndTimeChanged(EndTimeChangedHandler handler)
        {
            EndTimeChanged += handler;
        }

        public void RemoveEndTimeChanged(EndTimeChangedHandler handler)
        {
            EndTimeChanged -= handler;
        }

        public void AddTimestampChanged(TimestampChangedHandler handler)
        {
            TimestampChanged += handler;
        }

        public void RemoveTimestampChanged(TimestampChangedHandler handler)
        {
            TimestampChanged -= handler;
        }

        public void AddPositionChanged(EventHandler<ushort> handler)
        {
            PositionChanged += handler;
        }

        public void RemovePositionChanged(EventHandler<ushort> handler)
        {
            PositionChanged -= handler;
        }

        public void AddStopped(Action handler)
        {
            Stopped += handler;
        }

        public void RemoveStopped(Action handler)
        {
            Stopped -= handler;
        }

        public ICollector GetCollector()
        {
            return collector;
        }

        public void SetCollector(ICollector value)
        {
            collector = value;
            // Switching collectors invalidates the cached comment list so the next lookup reloads
            // from the new collector.
            commentsDirty = true;
        }

        public void AddHostPositionChanged(HostPositionChangedHandler handler)
        {
            HostPositionChanged += handler;
        }

        public void RemoveHostPositionChanged(HostPositionChangedHandler handler)
        {
            HostPositionChanged -= handler;
        }

        public void AddReady(Action<HostLatencyTracker> handler)
        {
            Ready += handler;
        }

        public void RemoveReady(Action<HostLatencyTracker> handler)
        {
            Ready -= handler;
        }

        public TimeWindow GetState()
        {
            return state;
        }

        private void SetState(TimeWindow value)
        {
            state = value;
        }

        /// <summary>
        /// Gets the host that this represents.
        /// </summary>
        public IHost GetHost2()
        {
            return host;
        }

        private void SetHost(IHost value)
        {
            host = value;
        }

        public string GetDisplayLabel()
        {
            return displayLabel;
        }

        private void SetDisplayLabel(string value)
        {
            displayLabel = value;
        }

        public LicenseStatusMode GetLicenseStatus()
        {
            return licenseStatus;
        }

        private void SetLicenseStatus(LicenseStatusMode value)
        {
            licenseStatus = value;
        }

        public bool IsCollecting()
        {
            // Needs a collector to be set; only CollectorStatus.Running counts as collecting.
            return this.GetCollector().GetStatus() == CollectorStatus.Running;
        }

        public string GetHostDisplayName()
        {
            // Uses the preferred name when the host has one and its HostName is not the
            // Messages2.BH text; otherwise falls back to the Messages2.Bh text when there is no
            // host or its address is empty, and to the address as text in every other case.
            if (this.GetHost2() != null && this.GetHost2().PreferredName != null && this.GetHost2().HostName != Messages2.BH())
            {
                return this.GetHost2().PreferredName;
            }
            if (this.GetHost2() == null || FileWatch.AddressComparer.IsEmpty(this.GetHost2().IPAddress))
            {
                return Messages2.Bh();
            }
            return FileWatch.AddressComparer.ToText(this.GetHost2().IPAddress);
        }

        public int GetPosition()
        {
            return position;
        }

        public void SetPosition(int value)
        {
            // Both position events are raised only on a real change; PositionChanged carries the
            // position cast to ushort, HostPositionChanged the int value and the host.
            if (value != position)
            {
                position = value;
                PositionChanged?.Invoke(this, (ushort)this.GetPosition());
                HostPositionChanged?.Invoke(this.GetPosition(), this.GetHost2());
            }
        }

        public Func<bool> GetCollectPredicate()
        {
            return collectPredicate;
        }

        public void SetCollectPredicate(Func<bool> value)
        {
            collectPredicate = value;
        }

        public Func<bool> GetDisplayPredicate()
        {
            return displayPredicate;
        }

        public void SetDisplayPredicate(Func<bool> value)
        {
            displayPredicate = value;
        }

        public bool EvaluateCollectPredicate()
        {
            // A missing predicate counts as false.
            return GetCollectPredicate()?.Invoke() ?? false;
        }

        public bool EvaluateDisplayPredicate()
        {
            return GetDisplayPredicate()?.Invoke() ?? false;
        }

        public void RefreshPreferredName()
        {
            // Needs a host; announces the new name by raising HostPositionChanged with the
            // unchanged position.
            if (this.GetHost2().PreferredName != preferredName)
            {
                preferredName = this.GetHost2().PreferredName;
                HostPositionChanged?.Invoke(this.GetPosition(), this.GetHost2());
            }
        }

        public TimeSpan GetWindow()
        {
            return window;
        }

        public void SetWindow(TimeSpan value)
        {
            // After Initialize, any span change raises WindowChanged, which wakes the worker
            // through WindowChangedSink and leads to a reload.
            if (value != window)
            {
                window = value;
                WindowChanged?.Invoke(this, GetStartTime(), GetWindow());
            }
        }

        /// <summary>
        /// The end time of displayed data.
        /// </summary>
        public DateTime GetStartTime()
        {
            // Zero ticks, which includes DateTime.MinValue, read as the current UTC clock, so an
            // unset end follows the present and every method built on it moves with time.
            if (startTime.Ticks <= 0)
            {
                return global::Utils.Clock.UtcNow;
            }
            return startTime;
        }

        public void SetStartTime(DateTime value)
        {
            if (startTime != value)
            {
                startTime = value;
                // Raises WindowChanged with the raw field values rather than the getters.
                WindowChanged?.Invoke(this, startTime, window);
            }
        }

        public string FormatWindowLabel()
        {
            // When either state bound is a MinValue or MaxValue sentinel, only the span text is
            // returned; otherwise the span text and local start and end labels are joined with
            // Messages2 separators.
            if (this.GetState().StartTime == DateTime.MinValue || this.GetState().StartTime == DateTime.MaxValue || this.GetState().EndTime == DateTime.MinValue || this.GetState().EndTime == DateTime.MaxValue)
            {
                return TimeSpanParser.TimeSpanToDisplay(GetWindow());
            }
            var start = this.GetState().StartTime.ToLocalTime();
            var end = this.GetState().EndTime.ToLocalTime();
            // Both labels get the same short-range flag (range under one hour) and their own flag
            // for lying more than a day before the local clock time.
            bool shortRange = end - start < TimeSpan.FromHours(1);
            var startLabel = TimeAndDate.GetTimeSpanText(start, global::Utils.Clock.Now - start > TimeSpan.FromDays(1), shortRange);
            var endLabel = TimeAndDate.GetTimeSpanText(end, global::Utils.Clock.Now - end > TimeSpan.FromDays(1), shortRange);
            return TimeSpanParser.TimeSpanToDisplay(GetWindow()) + Messages2.BI() + startLabel + Messages2.ah() + endLabel + Messages2.Bi();
        }

        public DateTime ClampTimestamp(DateTime assumedDateTime)
        {
            // Pulls a proposed window end into the data range: the window start may reach at most
            // 20% of a window before earliestTime, and the end may not pass latestTime once that
            // is set. Example: window 10 min and earliest 12:00 give a limit of 11:58; a proposed
            // end of 12:05 would start at 11:55, so it becomes 12:08; with latest at 12:06 the
            // second check then returns 12:06, so the latest bound wins.
            var nextPoint = assumedDateTime - GetWindow();
            var diff = (long)(GetWindow().Ticks * 0.2f);
            var largestLogicalDate = GetEarliestTime().AddTicks(-diff);
            if (nextPoint < largestLogicalDate)
            {
                assumedDateTime = largestLogicalDate + GetWindow();
            }
            if (assumedDateTime > GetLatestTime() && GetLatestTime() != DateTime.MinValue)
            {
                assumedDateTime = GetLatestTime();
            }

            return assumedDateTime;
        }

        public void ActivateIfPending()
        {
            // Turns an Offset state, as RequestRefresh sets it, into an active Anchored one; the
            // window end moves to the latest data time in every case.
            if (this.GetState().Mode == TimeWindow.TimeWindowMode.Offset)
            {
                this.GetState().Mode = TimeWindow.TimeWindowMode.Anchored;
                this.GetState().IsActive = true;
            }
            ApplyLatestTimestamp();
        }

        public void ApplyLatestTimestamp()
        {
            // Setting the end may raise WindowChanged and wake the worker; TimestampChanged then
            // reports the effective end, which is the clock time while latestTime is still unset.
            this.SetStartTime(GetLatestTime());
            TimestampChanged?.Invoke(GetStartTime());
        }

        public void RaiseWindowChanged()
        {
            // Raises WindowChanged even without a change, which after Initialize wakes the worker
            // for another poll; CommentsChangedSink relies on this.
            WindowChanged?.Invoke(this, startTime, window);
        }

        /// <summary>
        /// The start time of displayed data.
        /// </summary>
        public DateTime GetWindowStart()
        {
            if (GetStartTime() != DateTime.MinValue)
            {
                // Example: an end of 12:00 with a 30 min span gives a window start of 11:30.
                return GetStartTime() - GetWindow();
            }
            return DateTime.MinValue;
        }

        public DateTime GetEarliestTime()
        {
            return earliestTime;
        }

        public void SetEarliestTime(DateTime value)
        {
            // Unlike SetLatestTime this raises no event and does not wake the worker; the next
            // capture simply sees the new value.
            earliestTime = value;
        }

        public DateTime GetLatestTime()
        {
            return latestTime;
        }

        public void SetLatestTime(DateTime value)
        {
            if (latestTime != value)
            {
                latestTime = value;
                EndTimeChanged?.Invoke(value);
            }
        }

        public int GetResolution()
        {
            return resolution;
        }

        public void SetResolution(int value)
        {
            // Values of zero or less are ignored, so once set the resolution cannot go back to the
            // unset -1.
            if (value > 0 && resolution != value)
            {
                resolution = value;
                WindowChanged?.Invoke(this, GetStartTime(), GetWindow());
            }
        }

        public double ComputeFraction(DateTime mouseLocation)
        {
            // Returns a fractional bucket position rather than a 0..1 fraction: (time - start) /
            // span * resolution. Example: span 60 min, resolution 120 and a time 15 min after the
            // window start give 30.0. A zero span returns 0 instead of dividing by zero.
            if (GetStartTime() == GetWindowStart())
            {
                return 0d;
            }
            return (mouseLocation - GetWindowStart()).TotalSeconds / (GetStartTime() - GetWindowStart()).TotalSeconds * GetResolution();
        }

        public long GetBucketTicks()
        {
            // The window split into resolution parts, e.g. one hour at resolution 100 gives 36 s
            // (360,000,000 ticks); integer division drops any remainder, and the unset resolution
            // of -1 gives a negative length.
            return GetWindow().Ticks / GetResolution();
        }

        public float GetLatency()
        {
            return LatencySource?.Invoke(this) ?? GetLatencyValue();
        }

        public void RaiseLatencyChanged()
        {
            LatencyChanged?.Invoke(latency);
        }

        public float GetLatencyValue()
        {
            return latency;
        }

        public void SetLatency(float value)
        {
            // Zero and unchanged values are ignored, so the ceiling is never set to 0; every
            // accepted change raises LatencyChanged.
            if (latency != value && value != 0f)
            {
                latency = value;
                RaiseLatencyChanged();
            }
        }

        public bool GetIsActive()
        {
            return isActive;
        }

        public void SetIsActive(bool value)
        {
            // ActiveChanged is raised only on a real change.
            if (isActive != value)
            {
                isActive = value;
                ActiveChanged?.Invoke(this);
            }
        }

        public void AddActiveChanged(Action<HostLatencyTracker> handler)
        {
            ActiveChanged += handler;
        }

        public void RemoveActiveChanged(Action<HostLatencyTracker> handler)
        {
            ActiveChanged -= handler;
        }

        public void AddHideRequested(Action<HostLatencyTracker> handler)
        {
            HideRequested += handler;
        }

        /// <summary>
        /// Asks the session to take the graph out of its shown graphs.
        /// </summary>
        public void Hide()
        {
            HideRequested?.Invoke(this);
        }

        public static string BuildKey(string localKey, int collectorID)
        {
            // Joins the two parts with the Messages2.BJ separator; Initialize passes the collector
            // ID and the host's ID.
            return localKey + Messages2.BJ() + collectorID.ToString();
        }

        void HostNameSink(IHostNameResolutionArgs e)
        {
            // Events whose host ID the collector cannot resolve are ignored; otherwise this
            // tracker's host name is re-read.
            var h = this.GetCollector().GetHost(e.HostID);
            if (h != null)
            {
                RefreshPreferredName();
            }
        }

        public void Initialize(ICollector collector, IHost host, aO presenterSource, TimeWindow timeWindow, LicenseStatusMode licenseStatus)
        {
            // Fields are set directly here rather than through the setters, so no WindowChanged or
            // EndTimeChanged is raised during setup; WindowChangedSink is attached last, and only
            // later changes wake the worker.
            this.SetCollector(collector);
            this.SetLicenseStatus(licenseStatus);
            this.SetPresenter(new aP(this, presenterSource));
            this.SetState(timeWindow);
            // The state's EndTime becomes the window end; if it is unset, GetStartTime falls back
            // to the clock, and that clock time then also seeds earliestTime and latestTime below.
            startTime = this.GetState().EndTime;
            window = this.GetState().Span;
            this.SetDisplayLabel(BuildKey(collector.CollectorID, host.HostID));
            this.SetHost(host);
            // -1 lets the first positive maximum from BuildRows pass the greater-than test.
            latency = -1f;
            // Reference and AnchorTime win when set; otherwise both bounds start at the effective
            // window end.
            earliestTime = this.GetState().Reference != DateTime.MinValue ?
                           this.GetState().Reference :
                           GetStartTime();
            latestTime = this.GetState().AnchorTime != DateTime.MinValue ?
                         this.GetState().AnchorTime :
                         GetStartTime();
            this.AddWindowChanged(WindowChangedSink);
        }

        public void SubscribeHostEvents()
        {
            // Needs Initialize first, since it reads the collector and host; Dispose removes both
            // handlers.
            hostEvents = this.GetCollector().GetHostEvents(this.GetHost2().HostID);
            hostEvents.HostNameChanged += HostNameSink;
            this.GetCollector().CommentsChanged += CommentsChangedSink;
        }

        void WindowChangedSink(HostLatencyTracker hop, DateTime date, TimeSpan timeSpan)
        {
            SignalWorker();
        }

        public void StartWorker()
        {
            // WorkerLoop runs on a long-running task at most once per instance; because hasStarted
            // is never cleared, a worker that has ended is not started again.
            if (!hasStarted)
            {
                hasStarted = true;
                Task.Factory.StartNew(WorkerLoop, TaskCreationOptions.LongRunning);
            }
        }

        void CommentsChangedSink(ICommentChangeArgs caa)
        {
            // Marks the comment cache stale and raises WindowChanged, so the worker polls again.
            commentsDirty = true;
            RaiseWindowChanged();
        }

        public void RaiseReady()
        {
            Ready?.Invoke(this);
        }

        public void RaiseStopped()
        {
            Stopped?.Invoke();
        }

        public void SignalWorker()
        {
            // Setting an already signalled AutoResetEvent changes nothing, so a burst of changes
            // before the worker wakes yields one poll.
            workerSignal.Set();
        }

        private T InvokeWithTimeout<T>(Func<T> task, TimeSpan after)
        {
            // Without a scheduler the task runs inline inside the invoker call, so done is already
            // set and Wait returns at once; with a scheduler the caller blocks for at most the
            // given time, and a timeout throws TimeoutException, which PollBuckets catches.
            var result = default(T);
            var done = new ManualResetEventSlim();
            DelayedActionHandler invoker = this.GetScheduler() ?? ((action, delay) => action());
            // the trace window's scheduler runs the task later, on the main thread: wait for it as long as asked
            invoker(() => { result = task(); done.Set(); }, after);
            // The same TimeSpan is handed to the scheduler and used as the wait limit.
            if (!done.Wait(after))
                throw new TimeoutException();
            return result;
        }

        private (TimeRange, SeriesState) CaptureState()
        {
            // The snapshot and the range to fetch are taken under the bucket lock so the first and
            // last bucket ticks match what ComputeRange sees; an unset end is captured as the
            // clock time of this call.
            lock (series.Buckets)
            {
                var currentPropertyStates = new SeriesState();
                // SampleCount and PeakCount store the series' first and last ticks, the same
                // values LoadBuckets writes back after a load.
                currentPropertyStates.SetSampleCount(series.FirstTick);
                currentPropertyStates.SetPeakCount(series.LastTick);
                currentPropertyStates.SetWindowStartTicks(GetWindowStart().Ticks);
                currentPropertyStates.SetWindowEndTicks(GetStartTime().Ticks);
                currentPropertyStates.SetPeriodTicks(GetBucketTicks());
                currentPropertyStates.SetEarliestTicks(GetEarliestTime().Ticks);
                currentPropertyStates.SetLatestTicks(GetLatestTime().Ticks);
                currentPropertyStates.SetResolution(GetResolution());
                currentPropertyStates.SetWindow(GetWindow());
                currentPropertyStates.SetIsStale(EvaluateCollectPredicate());
                currentPropertyStates.SetIsPaused(EvaluateDisplayPredicate());
                var requestedCriteria = series.ComputeRange(GetWindow(),
                                                            GetResolution(),
                                                            EvaluateCollectPredicate(),
                                                            EvaluateDisplayPredicate(),
                                                            GetWindowStart(),
                                                            GetStartTime(),
                                                            GetEarliestTime(),
                                                            GetLatestTime(),
                                                            GetBucketTicks());
                return (requestedCriteria, currentPropertyStates);
            }
        }

        private (TimeRange, SeriesState) CaptureStateWithTimeout()
        {
            // Six seconds is the longest PollBuckets waits for the scheduler before treating the
            // capture as timed out.
            return InvokeWithTimeout<(TimeRange, SeriesState)>(CaptureState, TimeSpan.FromSeconds(6));
        }

        public void PollBuckets(bool forceOnTimeout, bool loadComments)
        {
            // Loads only what changed since the last poll: it captures the view state, skips
            // loading when the state matches currentState or the requested range is empty or
            // inverted, and otherwise passes the range to LoadBuckets. The worker calls it with
            // both flags false.
            if (GetResolution() <= 0)
            {
                return;
            }

            // The tuple starts with nulls; every path that uses it assigns it first.
            var args = (DataCriteria: (TimeRange)null, CurrentPropertyValues: (SeriesState)null);
            try
            {
                args = CaptureStateWithTimeout();
            }
            catch (TimeoutException)
            {
                // Without forcing, a timed-out capture skips this poll entirely.
                if (!forceOnTimeout)
                {
                    return;
                }

                // Forced path: the series is emptied, the state is captured on this thread without
                // the scheduler, and the whole requested range is loaded. CaptureState's own lock
                // on the same object succeeds because the monitor is re-entrant for the thread
                // holding it.
                lock (series.Buckets)
                {
                    series.Clear();
                    args = CaptureState();
                }
                LoadBuckets(args.DataCriteria, args.CurrentPropertyValues, loadComments);
                currentState = args.CurrentPropertyValues;
                return;
            }
            var requestedDataCriteria = args.DataCriteria;
            var newCurrentPropertyValues = args.CurrentPropertyValues;
            TimeRange currentDataCriteria = null;
            // With loadComments, a detail range found in the loaded series for the current window
            // takes priority over the requested range.
            if (loadComments)
            {
                lock (series.Buckets)
                {
                    currentDataCriteria = series.FindDetailRange(startTime - window, startTime, GetBucketTicks());
                }
            }
            // The requested range is loaded only when it is non-empty, starts before it ends,
            // differs from the last snapshot and no detail range was found; otherwise only a found
            // detail range is loaded, with the loadComments flag false.
            if (requestedDataCriteria.IsEmpty() || requestedDataCriteria.GetStartTicks() >= requestedDataCriteria.GetEndTicks() || !currentState.HasChanged(newCurrentPropertyValues) || currentDataCriteria != null)
            {
                if (currentDataCriteria != null)
                {
                    // LoadBuckets locks the same object again; the monitor allows that on the
                    // thread already holding it.
                    lock (series.Buckets)
                    {
                        LoadBuckets(currentDataCriteria, args.CurrentPropertyValues, false);
                    }
                }
            }
            else
            {
                LoadBuckets(requestedDataCriteria, newCurrentPropertyValues, loadComments);
            }
            // currentState is replaced even when nothing was loaded, so the next comparison is
            // against this capture.
            currentState = newCurrentPropertyValues;
        }

        private void WorkerLoop()
        {
            // Each wake-up polls once; Dispose, a closed collector, a lost connection or
            // cancellation end the loop quietly, and any other exception is reported through
            // Faulted and also ends it, because the catch blocks sit outside the while loop.
            FileWatch.Logger.Log(Messages2.Bj());
            try
            {
                while (true)
                {
                    workerSignal.WaitOne();
                    // Checked after waking, so the Set from Dispose makes the loop exit instead of
                    // polling.
                    if (cancellation.IsCancellationRequested || this.GetCollector().GetStatus() == CollectorStatus.Closed)
                    {
                        return;
                    }
                    this.PollBuckets(false, false);
                }
            }
            catch (Remoting.NotConnectedException)
            {
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                Faulted?.Invoke(ex.Message, ex);
            }
        }

        private void LoadBuckets(TimeRange dataCriteria, SeriesState current, bool loadComments)
        {
            // Fetches the range from the collector outside the lock; then, under the lock, it
            // either clears the series or trims it and cuts out the requested span, inserts the
            // new points and records the new first and last keys in current. BusyChanged(false)
            // and BucketsUpdated follow only if the collector is still open at the end.
            BusyChanged?.Invoke(true);

            var requestedKey = new DateTime(dataCriteria.GetStartTicks(), DateTimeKind.Utc);
            var maxKey = new DateTime(dataCriteria.GetEndTicks(), DateTimeKind.Utc);
            // Buckets more than five window spans beyond either edge of the view fall outside the
            // kept area; a requested range that reaches past it starts over.
            var msBorder = current.GetWindow().Ticks * 5;
            long firstExpectedPoint = current.GetWindowStartTicks() - msBorder;
            long lastExpectedPoint = current.GetWindowEndTicks() + msBorder;
            if (this.GetCollector().GetStatus() == CollectorStatus.Closed)
            {
                return;
            }
            var epoch = false;
            // Starting over widens the view by a fifth of its length on each side, rounded down to
            // whole periods, and marks the first and last keys unknown. Example: a 1 h window at
            // resolution 100 has 36 s periods, and 12 min is a whole multiple of 36 s, so the
            // fetch runs from 12 min before to 12 min after the window.
            if (requestedKey.Ticks < firstExpectedPoint || maxKey.Ticks > lastExpectedPoint)
            {
                epoch = true;
                long expand = (current.GetWindowEndTicks() - current.GetWindowStartTicks()) / 5;
                expand = expand - (expand % current.GetPeriodTicks());

                requestedKey = new DateTime(current.GetWindowStartTicks() - expand);
                maxKey = new DateTime(current.GetWindowEndTicks() + expand);
                current.SetPeakCount(long.MinValue);
                current.SetSampleCount(long.MinValue);
            }
            // The collector call runs without the bucket lock, so readers are not blocked during
            // the fetch.
            var data = this.GetCollector().GetDataPointBuckets(this.GetHost2().HostID, requestedKey, maxKey, current.GetPeriodTicks(), current.GetIsStale(), loadComments);
            lock (series.Buckets)
            {
                // A change of resolution, window span or collect-predicate flag makes the cached
                // buckets incompatible, so they are dropped as on a fresh start.
                if (epoch ||
                    series.Level != current.GetResolution() ||
                    series.Period != current.GetWindow() ||
                    series.Aggregated != current.GetIsStale())
                {
                    series.Clear();
                }
                else
                {
                    var removedStart = 0;
                    var removedEnd = 0;
                    // The newest bucket at or before the lower keep bound is kept as an anchor, so
                    // the view's left edge still has a preceding bucket; DefaultIfEmpty yields a
                    // default entry when there is none.
                    var first = series.Buckets.Where(p => p.Key <= firstExpectedPoint).DefaultIfEmpty().MaxBy(p => p.Key);
                    while (series.Buckets.Count > 0 && series.Buckets.Keys[0] < firstExpectedPoint)
                    {
                        if (series.Buckets.Keys[0] != first.Key)
                        {
                            series.Buckets.RemoveAt(0);
                            removedStart++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    while (series.Buckets.Count > 0 && series.Buckets.Keys[series.Buckets.Count - 1] > lastExpectedPoint)
                    {
                        series.Buckets.RemoveAt(series.Buckets.Count - 1);
                        removedEnd++;
                    }

                    // FindIndex returns the bitwise complement of the insertion point on a miss,
                    // which ~ turns back into a position; everything from the start position up
                    // to, but not including, the end position is removed so fresh data replaces
                    // it.
                    var startIndex = series.FindIndex(requestedKey.Ticks);
                    var endIndex = series.FindIndex(maxKey.Ticks);
                    if (startIndex < 0)
                    {
                        startIndex = ~startIndex;
                    }
                    if (endIndex < 0)
                    {
                        endIndex = ~endIndex;
                    }
                    var removeSize = endIndex - startIndex;

                    if (removeSize > 0)
                    {
                        if (startIndex < 0)
                        {
                            startIndex = 0;
                        }
                        if (removeSize > series.Buckets.Count)
                        {
                            removeSize = series.Buckets.Count - startIndex;
                        }
                        series.Buckets.RemoveRange(startIndex, removeSize);
                    }
                }
                if (data != null)
                {
                    foreach (var point in data.Points)
                    {
                        // UnitNumber counts periods back from the range end, e.g. an end of 12:00,
                        // a 36 s period and UnitNumber 2 give the key 11:58:48; assigning by key
                        // overwrites any bucket already stored at that tick.
                        var delta = current.GetPeriodTicks() * point.UnitNumber;
                        var time = maxKey - TimeSpan.FromTicks(delta);
                        point.MoreDetailAvailable = data.MoreDetailAvailable;
                        series.Buckets[time.Ticks] = point;
                    }
                }
                // An empty series records long.MinValue for both ends, which HasChanged then
                // compares like any other value.
                current.SetSampleCount(series.Buckets.Count == 0 ? long.MinValue : series.Buckets.Keys[0]);
                current.SetPeakCount(series.Buckets.Count == 0 ? long.MinValue : series.Buckets.Keys[series.Buckets.Count - 1]);
                // The series keeps the flags and shape it was built with, so the next load can
                // tell whether its buckets still fit.
                series.Partial = current.GetIsPaused();
                series.Aggregated = current.GetIsStale();
                series.Level = current.GetResolution();
                series.Period = current.GetWindow();
            }
            // If the collector closed during the fetch, neither BusyChanged(false) nor
            // BucketsUpdated is raised.
            if (this.GetCollector().GetStatus() != CollectorStatus.Closed)
            {
                BusyChanged?.Invoke(false);
                BucketsUpdated?.Invoke(this.GetHost2().HostID);
            }
        }

        public ScanStatistics[] BuildRows()
        {
            // Builds resolution + 2 rows from the newest slice backwards, walking the buckets with
            // one index; each row takes the bucket that covers its slice start, merged with any
            // later buckets in the same slice. A second pass sets MaxLatency and Deviation2 from
            // neighbours, and the largest row MinLatency is rounded into the latency ceiling.
            var deviceMaxLatency = 0f;
            lock (series.Buckets)
            {
                if (GetStartTime() == DateTime.MinValue ||
                    series.Buckets.Count == 0)
                {
                    return new ScanStatistics[0];
                }
                // Two rows more than the resolution; BuildTooltip accepts indexes 0 through
                // resolution.
                var width = GetResolution() + 2;
                // Existing row objects are reset and reused rather than allocated again.
                if (rows == null || rows.Length != width)
                {
                    rows = new ScanStatistics[width];
                }
                for (int i = 0; i < rows.Length; i++)
                {
                    ScanStatistics dp = rows[i];

                    if (dp == null)
                    {
                        dp = new ScanStatistics();
                        rows[i] = dp;
                    }
                    else
                    {
                        dp.Reset();
                    }
                }

                var bucketTicks = GetBucketTicks();

                if (series.Buckets.Keys.Count == 0)
                {
                    return rows;
                }

                // Start tick of the last slice; the walk begins at the bucket stored there or, on
                // a miss, at the first later bucket, or at the last bucket when none is later.
                var max = BucketStartTicks(width - 1, bucketTicks);

                int index = series.Buckets.IndexOf(max);
                if (index < 0)
                {
                    index = ~index;
                    if (index == series.Buckets.Keys.Count)
                    {
                        // Key fell off the end
                        index--;
                    }
                }
                max = series.Buckets.Keys[index];
                var maxNext = series.Buckets.Values[index];
                // Index of a start-of-trace bucket used by the row to the right, or -1.
                var prev = -1;

                for (int i = width - 1; i >= 0; i--)
                {
                    ScanStatistics sliceDisplayPoint = rows[i];
                    var sliceStart = BucketStartTicks(i, bucketTicks);
                    var sliceEnd = sliceStart + bucketTicks;
                    var buckets = new List<IDataPointBucket>();
                    // Steps back while the preceding bucket still starts in this slice, collecting
                    // each passed bucket that lies before the slice end; the walk stops with max
                    // and maxNext on the earliest bucket at or after the slice start, when there
                    // is one.
                    while (index > 0 && series.Buckets.Keys[index - 1] >= sliceStart)
                    {
                        if (max < sliceEnd)
                        {
                            buckets.Add(maxNext);
                        }
                        index--;
                        maxNext = series.Buckets.Values[index];
                        max = series.Buckets.Keys[index];
                    }
                    // Counts are summed, and average and jitter are weighted by each bucket's
                    // LatencyCount. Example: 2 samples at 10 ms and 6 at 20 ms give 8 samples and
                    // 2/8*10 + 6/8*20 = 17.5 ms. FirstLatency comes from the earliest bucket, the
                    // minimum and maximum span all of them, and IsStartTrace looks only at the
                    // later buckets.
                    if (buckets.Count > 0)
                    {
                        var jitters = new DataPointBucket();
                        jitters.LatencyCount = maxNext.LatencyCount + buckets.Sum(p => p.LatencyCount);
                        jitters.LostPacketCount = maxNext.LostPacketCount + buckets.Sum(p => p.LostPacketCount);
                        jitters.AverageLatency = ((float)maxNext.LatencyCount / (float)jitters.LatencyCount) * maxNext.AverageLatency;
                        jitters.AverageLatency += buckets.Sum(p => ((float)p.LatencyCount / (float)jitters.LatencyCount) * p.AverageLatency);
                        jitters.Jitter = ((float)maxNext.LatencyCount / (float)jitters.LatencyCount) * maxNext.Jitter;
                        jitters.Jitter += buckets.Sum(p => ((float)p.LatencyCount / (float)jitters.LatencyCount) * p.Jitter);
                        jitters.IsStartTrace = buckets.Any(p => p.IsStartTrace);
                        jitters.FirstLatency = maxNext.FirstLatency;
                        jitters.LatencyMinimum = Math.Min(maxNext.LatencyMinimum, buckets.Min(p => p.LatencyMinimum));
                        jitters.LatencyMaximum = Math.Max(maxNext.LatencyMaximum, buckets.Max(p => p.LatencyMaximum));
                        maxNext = jitters;
                    }

                    // A row is filled only when the current bucket lies at or after its slice
                    // start; otherwise it stays reset and inactive.
                    if (max >= sliceStart)
                    {
                        // When the row to the right used a start-of-trace bucket and this row uses
                        // a different bucket, that right-hand row is marked paused.
                        if (prev > -1 && prev != index && i < width - 1)
                        {
                            rows[i + 1].IsPaused = true;
                            prev = -1;
                        }

                        // The bucket's key minus its own period is still after the slice start, so
                        // the bucket does not reach back to the beginning of this slice.
                        if (sliceStart < max - maxNext.Period)
                        {
                            // no signal in whole window
                            if (index == 0)
                            {
                                // For the earliest bucket the row is paused with MinLatency set to
                                // FloatComparer.Missing, and continue skips the min/max copy and
                                // the ceiling update below.
                                sliceDisplayPoint.IsPaused = true;
                                sliceDisplayPoint.MinLatency = FloatComparer.Missing;
                                sliceDisplayPoint.TotalCount = i;
                                sliceDisplayPoint.IsActive = true;
                                continue;
                            }

                            // no data going into this time period
                            if (maxNext.IsStartTrace)
                            {
                                // starts of sequences need to be displayed, since they show the start of a trace
                                sliceDisplayPoint.IsPaused = true;
                            }
                            else
                            {
                                // A partial slice shows the bucket's first latency instead of its
                                // average, counted as one success or one loss as
                                // FloatComparer.IsLoss decides.
                                sliceDisplayPoint.ByteCount = maxNext.RouteBitMask;
                                sliceDisplayPoint.Samples = maxNext.RouteHostLatencies;
                                sliceDisplayPoint.Warnings2 = maxNext.RouteHostSentCount;
                                sliceDisplayPoint.Errors = maxNext.RouteHostLostCount;
                                sliceDisplayPoint.Flags = maxNext.RouteLength;
                                sliceDisplayPoint.MinLatency = maxNext.FirstLatency;
                                sliceDisplayPoint.Threshold = maxNext.Jitter;
                                sliceDisplayPoint.SucceededCount2 = FloatComparer.IsLoss(maxNext.FirstLatency) ? 0 : 1;
                                sliceDisplayPoint.FailedCount = FloatComparer.IsLoss(maxNext.FirstLatency) ? 1 : 0;
                                sliceDisplayPoint.IsPaused = maxNext.FirstIsNotParticipating;
                            }
                            prev = -1;
                        }
                        else
                        {
                            // A fully covered slice shows the bucket's averaged values and counts;
                            // prev keeps this bucket's index if it starts a trace, so the next row
                            // to the left can mark this one paused.
                            sliceDisplayPoint.ByteCount = maxNext.RouteBitMask;
                            sliceDisplayPoint.Flags = maxNext.RouteLength;
                            sliceDisplayPoint.Samples = maxNext.RouteHostLatencies;
                            sliceDisplayPoint.Warnings2 = maxNext.RouteHostSentCount;
                            sliceDisplayPoint.Errors = maxNext.RouteHostLostCount;
                            sliceDisplayPoint.MinLatency = maxNext.AverageLatency;
                            sliceDisplayPoint.Threshold = maxNext.Jitter;
                            sliceDisplayPoint.SucceededCount2 = maxNext.LatencyCount;
                            sliceDisplayPoint.FailedCount = maxNext.LostPacketCount;
                            sliceDisplayPoint.IsPaused = maxNext.HasNotParticipating;
                            prev = maxNext.IsStartTrace ? index : -1;
                        }
                        // Row fields receive bucket values under other names: AverageLatency gets
                        // LatencyMinimum, LastLatency gets LatencyMaximum, and TotalCount the
                        // row's own slice index, which BuildTooltip matches on.
                        sliceDisplayPoint.AverageLatency = maxNext.LatencyMinimum;
                        sliceDisplayPoint.LastLatency = maxNext.LatencyMaximum;
                        sliceDisplayPoint.TotalCount = i;
                        sliceDisplayPoint.IsActive = true;

                        // The ceiling follows MinLatency, which for filled rows holds the bucket
                        // average or first latency.
                        if (sliceDisplayPoint.MinLatency > deviceMaxLatency)
                        {
                            deviceMaxLatency = sliceDisplayPoint.MinLatency;
                        }
                    }
                }
                // For each active row, a lower non-negative left MinLatency becomes MaxLatency; a
                // lower non-negative right MinLatency replaces it only when MaxLatency is NaN or
                // the right value is smaller still. Deviation2 is set the same way from Threshold,
                // using the right neighbour only if it has progress. Example: a row at 30 with
                // neighbours 25 and 20 ends with MaxLatency 20.
                for (int i = 0; i < rows.Length; i++)
                {
                    ScanStatistics stripLocation = rows[i];
                    if (stripLocation.IsActive)
                    {
                        ScanStatistics stripLocationNext = i + 1 < rows.Length ? rows[i + 1] : null;
                        ScanStatistics stripLocationPrevious = i > 0 ? rows[i - 1] : null;

                        if (stripLocationPrevious != null)
                        {
                            if (stripLocation.MinLatency > stripLocationPrevious.MinLatency && stripLocationPrevious.MinLatency >= 0f)
                            {
                                stripLocation.MaxLatency = stripLocationPrevious.MinLatency;
                            }
                            if (stripLocation.Threshold > stripLocationPrevious.Threshold && stripLocationPrevious.Threshold >= 0f)
                            {
                                stripLocation.Deviation2 = stripLocationPrevious.Threshold;
                            }
                        }
                        if (stripLocationNext != null)
                        {
                            if (stripLocation.MinLatency > stripLocationNext.MinLatency && stripLocationNext.MinLatency >= 0f)
                            {
                                if (float.IsNaN(stripLocation.MaxLatency) || stripLocationNext.MinLatency < stripLocation.MaxLatency)
                                {
                                    stripLocation.MaxLatency = stripLocationNext.MinLatency;
                                }
                            }
                            if (stripLocation.Threshold > stripLocationNext.Threshold && stripLocationNext.Threshold >= 0f)
                            {
                                if (float.IsNaN(stripLocation.Deviation2) || stripLocationNext.Threshold < stripLocation.Deviation2)
                                {
                                    if (stripLocationNext.HasProgress)
                                    {
                                        stripLocation.Deviation2 = stripLocationNext.Threshold;
                                    }
                                }
                            }
                        }
                    }
                }
                // Rounds the maximum up with a step that grows with its size: 0.137 becomes 0.14,
                // 2.31 becomes 2.4, 7.2 becomes 8, and from 10 up it goes to the next multiple of
                // ten plus ten, so 47 and 50 both become 60.
                if (deviceMaxLatency < 0.2)
                {
                    deviceMaxLatency = (float)Math.Ceiling(deviceMaxLatency * 100) / 100; // nearest hundredth
                }
                else if (deviceMaxLatency < 4)
                {
                    deviceMaxLatency = (float)Math.Ceiling(deviceMaxLatency * 10) / 10; // nearest tenth
                }
                else if (deviceMaxLatency < 10)
                {
                    deviceMaxLatency = (float)Math.Ceiling(deviceMaxLatency); // nearest
                }
                else
                {
                    deviceMaxLatency = (float)(Math.Ceiling(deviceMaxLatency / 10) * 10) + 10; // nearest tenner

                }
                // The ceiling rises at once but falls only when the new value is more than 15%
                // below it: from 100, a new 80 is applied (20%) while 90 is kept (10%).
                if (deviceMaxLatency > GetLatencyValue())
                {
                    SetLatency(deviceMaxLatency);
                }
                else if ((GetLatencyValue() - deviceMaxLatency) / GetLatencyValue() > 0.15)
                {
                    SetLatency(deviceMaxLatency); // LOWER quickly so we don't run out of room for data points.
                }
                return rows;
            }
        }

        public AxisScale BuildAxis(DisplaySettings displaySettings, double actualDisplayWidth)
        {
            // Returns the cached axis when neither the display length nor the ceiling has changed
            // since the last call; otherwise it aims for length/30 lines, at most ten, snaps the
            // value step to 1, 2, 2.5, 5, 7.5 or 10 times a power of ten, and keeps every line
            // position more than 10 pixels from the zero end.
            var clientMax = GetLatency();

            if (r_maxTicks == actualDisplayWidth && r_latencyMax == clientMax)
            {
                return axis;
            }
            r_latencyMax = clientMax;
            r_maxTicks = actualDisplayWidth;

            var timeLineYValues = new List<float>();
            var displayFactor = actualDisplayWidth / 30; // put them at least 30 pixels apart
            if (displayFactor > 10)
            {
                displayFactor = 10;
            }

            var steps = clientMax / displayFactor;

            // Example: a length of 600 caps at 10 lines, so a ceiling of 60 gives a raw step of 6;
            // the magnitude is round(log10 6) = 1 and the mantissa round(6 / 10^0) = 6, which is
            // below 10, so it becomes 60 with magnitude 0, snaps to 75, and the step is 7.5.
            var deltaMagnitude = (int)Math.Round(Math.Log10(steps));
            var movingBaseDelta = (int)Math.Round(steps / Math.Pow(10, deltaMagnitude - 1));
            if (movingBaseDelta < 10)
            {
                movingBaseDelta *= 10;
                deltaMagnitude--;
            }
            if (movingBaseDelta <= 10)
            {
                movingBaseDelta = 10; // rounding up!
            }
            else if (movingBaseDelta <= 20)
            {
                movingBaseDelta = 20;
            }
            else if (movingBaseDelta <= 25)
            {
                movingBaseDelta = 25;
            }
            else if (movingBaseDelta <= 50)
            {
                movingBaseDelta = 50;
            }
            else if (movingBaseDelta <= 75)
            {
                movingBaseDelta = 75;
            }
            else
            {
                movingBaseDelta = 100;
            }
            steps = Math.Round(movingBaseDelta / 10f, 2) * Math.Pow(10, deltaMagnitude);
            // Continuing the example: 60 / 7.5 = 8 parts of 600 / 8 = 75 pixels, giving positions
            // 525 down to 75; position 0 at part 8 fails the over-10 test.
            var partitionCount = Math.Round(clientMax / steps);
            var actualPartitionSize = actualDisplayWidth / (clientMax / steps);
            for (var part = 1; part <= partitionCount; part++)
            {
                var displaySpace = (float)(actualDisplayWidth - (part * actualPartitionSize));
                if (displaySpace > 10)
                {
                    timeLineYValues.Add(displaySpace);
                }
            }
            var scale = new AxisScale();
            scale.SetGridLines(timeLineYValues);
            scale.SetGridStep((float)steps);
            axis = scale;

            // With a negative magnitude, the unit text embeds the number of decimals needed: the
            // first count from -magnitude, capped at 10, at which step × 10^count is whole, so
            // 0.25 with magnitude -1 gives 2. Steps with magnitude zero or more keep the
            // constructor's unit.
            if (deltaMagnitude < 0)
            {
                var count = -deltaMagnitude;
                for (; Math.Round(steps * Math.Pow(10, count)) != steps * Math.Pow(10, count) && count < 10; count++)
                {
                }
                axis.SetUnit(Messages2.BK() + count.ToString() + Messages2.Bk());
            }
            return axis;
        }

        public int CeilingBucketIndex(long ticks, long originTicks, long bucketTicks)
        {
            // Rounds up with integer arithmetic: origin 0, bucket 10 and ticks 21 give (21 + 9) /
            // 10 = 3, where FloorBucketIndex gives 2; for ticks before the origin, C# division
            // truncates toward zero.
            return (int)((ticks - originTicks + bucketTicks - 1) / bucketTicks);
        }

        public int FloorBucketIndex(long ticks, long originTicks, long bucketTicks)
        {
            return (int)((ticks - originTicks) / bucketTicks);
        }

        public int BucketIndexOf(long ticks)
        {
            // Measures from the window start as is, unlike BucketStartTicks, which aligns it
            // first.
            return this.FloorBucketIndex(ticks, GetWindowStart().Ticks, GetBucketTicks());
        }

        public int BucketIndexAt(DateTime time)
        {
            return this.BucketIndexOf(time.Ticks);
        }

        public DateTime TimeAtBucket(int index)
        {
            // Index 3 with 36 s buckets is 108 s after the window start; the product is a long
            // because GetBucketTicks returns long.
            return GetWindowStart() + TimeSpan.FromTicks(index * GetBucketTicks());
        }

        public long TicksAtBucket(int index)
        {
            return GetWindowStart().Ticks + index * GetBucketTicks();
        }

        public long BucketStartTicks(int index, long bucketTicks)
        {
            // Slice starts count from the window start as aligned by FloorToWholePeriod to
            // bucketTicks, while the step between slices uses GetBucketTicks.
            return DateTimeExtensions.FloorToWholePeriod(GetWindowStart(), bucketTicks).Ticks + index * GetBucketTicks();
        }

        public void RequestRefresh(DateTime resolvedEnd)
        {
            // Puts the shared state into Offset mode with the given end; ActivateIfPending later
            // turns Offset into Anchored.
            this.GetState().Mode = TimeWindow.TimeWindowMode.Offset;
            this.GetState().ResolvedEnd = resolvedEnd;
        }

        /// <summary>
        /// Removes the buckets at or after the given time.
        /// </summary>
        /// <param name="targetTimeWindow">The time from which buckets are removed.</param>
        /// <returns>True if buckets were removed, false otherwise.</returns>
        public bool TrimSamplesFrom(DateTime targetTimeWindow)
        {
            var removed = false;

            lock (series.Buckets)
            {
                // Removes from the end only and treats keys as ascending, so it stops at the first
                // key below the target.
                while (series.Buckets.Count > 0 && series.Buckets.Keys[series.Buckets.Count - 1] >= targetTimeWindow.Ticks)
                {
                    series.Buckets.RemoveAt(series.Buckets.Count - 1);
                    removed = true;
                }
            }
            return removed;
        }

        public IComment FindCommentWithinMinutes(DateTime poorTimingDate, double totalMinutes, bool useCache = true)
        {
            // Minutes form of FindCommentWithin; fractional minutes are accepted.
            return this.FindCommentWithin(poorTimingDate, TimeSpan.FromMinutes(totalMinutes), useCache);
        }

        /// <summary>
        /// Determines if there is a comment at the specified time.
        /// </summary>
        /// <param name="updater">The date to check for comments at.</param>
        /// <param name="timeSpan">The range +/- in which to check for comments.</param>
        /// <param name="useCache">True if the previous value list can be used (comments aren't changing at time of call), false to force reload.</param>
        /// <returns>The first comment found within the range, or null.</returns>
        public IComment FindCommentWithin(DateTime updater, TimeSpan timeSpan, bool useCache = true)
        {
            IComment found = null;
            // The cached comment list is reloaded only when it is marked dirty or the caller
            // declines the cache.
            if (commentsDirty || !useCache)
            {
                comments = this.GetCollector().GetComments();
                commentsDirty = false;
            }
            foreach (var x in comments)
            {
                // Duration makes the test symmetric: for a query at 10:00 within 5 minutes,
                // comments at 10:03 and 9:57 both match, and the first match in collector order
                // wins.
                if ((updater - x.Date).Duration() <= timeSpan)
                {
                    found = x;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Returns the comments that fall within the displayed time window.
        /// </summary>
        /// <param name="useCache">True if the previous value list can be used (comments aren't changing at time of call), false to force reload.</param>
        /// <returns>A list containing all relevant comments.</returns>
        public List<IComment> GetComments2(bool useCache = true)
        {
            if (commentsDirty || !useCache)
            {
                comments = this.GetCollector().GetComments();
                commentsDirty = false;
            }

            // IsInWindow keeps comments with both window bounds inclusive.
            return comments.Where(IsInWindow).ToList();
        }

        public string BuildTooltip(DateTime actualDate, int index)
        {
            // Every call rebuilds all rows through BuildRows, which can also move the latency
            // ceiling, and then formats the row whose TotalCount equals index; indexes outside 0
            // through resolution, or a row without progress, give null.
            if (index < 0 ||
                index > GetResolution())
            {
                return null;
            }
            ScanStatistics collection = null;
            ScanStatistics[] collection1 = BuildRows();

            foreach (ScanStatistics a1 in collection1)
            {
                if (a1.TotalCount == index)
                {
                    collection = a1;
                    break;
                }
            }

            if (collection == null ||
                !collection.HasProgress)
            {
                return null;
            }
            string milliValue = Messages2.af();
            var text = new StringBuilder(Messages2.BL() + actualDate.ToLocalTime().ToString() + Messages2.q());

            // One success prints only MinLatency, and only if it is positive; more successes print
            // the count plus MinLatency, AverageLatency and LastLatency, which BuildRows filled
            // from the bucket average or first latency, the minimum and the maximum; none prints
            // the Messages2.Bo text.
            if (collection.SucceededCount2 == 1)
            {
                if (collection.MinLatency > 0f)
                {
                    text.Append(Environment.NewLine + Messages2.Bl() + Math.Round(collection.MinLatency, 2) + Messages2.BM());
                }
            }
            else if (collection.SucceededCount2 > 1)
            {
                text.Append(
                    Environment.NewLine +
                    Messages2.Bm() + collection.SucceededCount2 + Environment.NewLine +
                    Messages2.BN() + Math.Round(collection.MinLatency, 2) + Messages2.BM() +
                    milliValue + Messages2.Bn() + Math.Round(collection.AverageLatency, 2) + Messages2.BM() +
                    milliValue + Messages2.BO() + Math.Round(collection.LastLatency, 2) + Messages2.BM());
            }
            else
            {
                text.Append(Environment.NewLine + Messages2.Bo());
            }

            // The failure rate is appended only when at least one loss was counted.
            if (collection.FailedCount > 0)
            {
                text.Append(Environment.NewLine + Messages2.BP() + Math.Round(collection.FailureRate, 2) + Messages2.Bp());
            }
            return text.ToString();
        }

        public void RaiseFlushed()
        {
            Flushed?.Invoke();
        }

        public void Dispose()
        {
            // Unhooks the host-name, comment and window handlers, then cancels and signals the
            // worker so a waiting WorkerLoop wakes, sees the cancellation and returns; a poll
            // already running is not interrupted.
            if (hostEvents != null)
            {
                hostEvents.HostNameChanged -= HostNameSink;
            }
            if (GetCollector() != null)
            {
                GetCollector().CommentsChanged -= CommentsChangedSink;
            }
            this.RemoveWindowChanged(WindowChangedSink);
            cancellation.Cancel();
            workerSignal.Set();
        }

        bool IsInWindow(IComment comment)
        {
            // Uses the effective window end, so an unset end means the current clock.
            return comment.Date <= GetStartTime() && comment.Date >= GetWindowStart();
        }
    }
}
