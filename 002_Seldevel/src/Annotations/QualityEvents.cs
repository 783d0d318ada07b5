/*
 * Slides a time window over monitored latency samples, keeping running totals of latency, jitter
 * and lost packets, and scores each window by subtracting two-slope penalties from 100.
 * QualityTrackerBase.Evaluate drives the loop. It calls the abstract ProcessSample for each window
 * with more than four counted samples, and Flush when a window has too few or the range ends. The
 * four trackers differ only in what they keep: the highest-scoring window, the lowest window under
 * a threshold, degraded periods, or runs of one quality category. Three curve classes pick a
 * preset row from a rounded Limit and evaluate the same two-slope shape as the penalty function.
 */
using System;
using System.Collections.Generic;
using aka;
using AlertClient;
using App.Metrics;
using Caching;
using ErrorReporting;
using Newtonsoft.Json;
using Seldevel.Model;

namespace Annotations
{
    /// <summary>
    /// Keeps a snapshot of the window with the highest score seen so far; ties keep the earlier
    /// window.
    /// </summary>
    public class WorstEventRecorder : QualityTrackerBase
    {
        /// <summary>
        /// Null until the first window arrives; afterwards holds the base running totals as they
        /// were for the stored window.
        /// </summary>
        public QualityEventPS WorstEvent;

        public WorstEventRecorder(IQualityDefPS definition) : base(definition)
        {
        }

        protected override void ProcessSample(DateTime start, DateTime end, float latency, float jitter, TimeSpan duration, float score)
        {
            // Only a strictly higher score replaces the stored window.
            if (WorstEvent != null && score <= WorstEvent.QualityScore)
            {
                return;
            }
            // The period runs from the window's oldest sample time to its newest, so a start at
            // t=2 s and an end at t=6.5 s gives 4.5 seconds.
            double periodSeconds = (end - start).TotalSeconds;
            WorstEvent = new QualityEventPS
            {
                StartTime = start,
                PeriodSeconds = (float)periodSeconds,
                SampleSizeSeconds = (float)sampleWindow.TotalSeconds,
                QualityScore = score,
                LostPacketCount = lostPacketCount,
                TotalLatency = totalLatency,
                LatencyCount = latencyCount,
                TotalJitter = totalJitter,
                JitterCount = jitterCount
            };
        }

        /// <summary>
        /// Nothing to close: the stored window is complete as soon as it is recorded.
        /// </summary>
        protected override void Flush(DateTime end)
        {
        }
    }

    /// <summary>
    /// Groups consecutive windows scoring below the threshold into events and tolerates short
    /// recoveries. Good windows go into a separate recovery accumulator, which is merged back if
    /// the score drops again before the dropout window passes. Otherwise the event is closed and
    /// scored from its own averages.
    /// </summary>
    public class DegradedPeriodTracker : QualityTrackerBase
    {
        /// <summary>
        /// Open degraded event, or null while the score is at or above the threshold.
        /// </summary>
        private QualityEventPS currentEvent;
        /// <summary>
        /// Pending recovery started by the first good window after degradation; its totals join the
        /// event only if degradation resumes.
        /// </summary>
        private QualityEventPS recoveryEvent;
        private readonly float threshold;
        private readonly List<IQualityEventPS> events = new List<IQualityEventPS>();

        /// <summary>
        /// Hides the base ComputeScore method with the list of closed events; Evaluate in the base
        /// class still calls the base method, because hiding is resolved against the static type.
        /// </summary>
        public new List<IQualityEventPS> ComputeScore => events;

        public DegradedPeriodTracker(IQualityDefPS definition, float threshold) : base(definition)
        {
            this.threshold = threshold;
        }

        protected override void ProcessSample(DateTime start, DateTime end, float latency, float jitter, TimeSpan duration, float score)
        {
            if (score < threshold)
            {
                // The event starts from the whole current window's totals, not just this sample.
                // Windows reach ProcessSample only with more than four counted samples, so the
                // event's latency-plus-loss count starts above zero.
                if (currentEvent == null)
                {
                    currentEvent = new QualityEventPS
                    {
                        StartTime = start,
                        SampleSizeSeconds = (float)sampleWindow.TotalSeconds,
                        TotalLatency = totalLatency,
                        LatencyCount = latencyCount,
                        TotalJitter = totalJitter,
                        JitterCount = jitterCount,
                        LostPacketCount = lostPacketCount
                    };
                    // The triggering sample is already in the snapshot, so it is not accumulated
                    // again.
                    return;
                }
                // Degradation resumed inside the dropout window, so the good samples seen
                // meanwhile are folded into the event and the recovery is discarded.
                if (recoveryEvent != null)
                {
                    currentEvent.TotalLatency += recoveryEvent.TotalLatency;
                    currentEvent.TotalJitter += recoveryEvent.TotalJitter;
                    currentEvent.LatencyCount += recoveryEvent.LatencyCount;
                    currentEvent.JitterCount += recoveryEvent.JitterCount;
                    currentEvent.LostPacketCount += recoveryEvent.LostPacketCount;
                    recoveryEvent = null;
                }
                // Each further bad sample adds only its own values, since the window totals were
                // taken when the event began.
                AccumulateSample(currentEvent, latency, jitter);
                return;
            }
            if (currentEvent != null)
            {
                if (recoveryEvent == null)
                {
                    // Recovery is timed from the first good sample's time, and the event's period
                    // is fixed to end there; it is recomputed if a later recovery starts.
                    recoveryEvent = new QualityEventPS { StartTime = end };
                    currentEvent.PeriodSeconds = (float)(end - currentEvent.StartTime).TotalSeconds;
                }
                // Example with a 2 s dropout window: a good sample at t=10 starts recovery
                // (difference 0), t=11 is accumulated, and at t=12 the difference is not under 2
                // s, so the event closes. With a zero dropout window the first good sample closes
                // it at once.
                if (end - recoveryEvent.StartTime < dropoutWindow)
                {
                    AccumulateSample(recoveryEvent, latency, jitter);
                    return;
                }
                // The closing sample is added to neither accumulator.
                CloseEvent();
            }
        }

        /// <summary>
        /// A loss counts only as a lost packet; a present latency adds to the latency totals and,
        /// when jitter was computed for it, to the jitter totals.
        /// </summary>
        private void AccumulateSample(QualityEventPS target, float latency, float jitter)
        {
            if (FloatComparer.IsLoss(latency))
            {
                target.LostPacketCount++;
                return;
            }
            if (!FloatComparer.IsMissing(latency))
            {
                target.TotalLatency += latency;
                target.LatencyCount++;
                if (!float.IsNaN(jitter))
                {
                    target.TotalJitter += jitter;
                    target.JitterCount++;
                }
            }
        }

        /// <summary>
        /// Called when a window has too few samples and when the range ends, so a gap in data
        /// closes any open event and splits a degraded period.
        /// </summary>
        protected override void Flush(DateTime end)
        {
            if (currentEvent == null)
            {
                return;
            }
            // With a recovery pending, the period already ends at the recovery start and is kept;
            // otherwise it extends to the flush time.
            if (recoveryEvent == null)
            {
                currentEvent.PeriodSeconds = (float)(end - currentEvent.StartTime).TotalSeconds;
            }
            CloseEvent();
        }

        private void CloseEvent()
        {
            // Scores the event from its own averages rather than the sliding window; the loss
            // share is lost / (measured + lost) * 100, e.g. 2 lost and 18 measured give 10
            // percent.
            currentEvent.QualityScore = QualityScoring.Score(
                definition,
                currentEvent.LatencyCount > 0 ? currentEvent.TotalLatency / currentEvent.LatencyCount : 0f,
                currentEvent.JitterCount > 0 ? currentEvent.TotalJitter / currentEvent.JitterCount : 0f,
                (float)currentEvent.LostPacketCount / (float)(currentEvent.LatencyCount + currentEvent.LostPacketCount) * 100f);
            ComputeScore.Add(currentEvent);
            // Clearing both fields lets the next bad window start a fresh event.
            currentEvent = null;
            recoveryEvent = null;
        }
    }

    /// <summary>
    /// Splits the timeline into runs of Poor, Fair or Good using the definition's BadScore and
    /// WarningScore cut-offs. Each run is recorded with its start time and length when the category
    /// changes or the range ends.
    /// </summary>
    public class QualityTransitionTracker : QualityTrackerBase
    {
        /// <summary>
        /// Run in progress; null before the first window and after a flush.
        /// </summary>
        private QualityTransitionPS current;
        private readonly List<IQualityTransitionPS> transitions = new List<IQualityTransitionPS>();

        /// <summary>
        /// Like DegradedPeriodTracker, hides the base scoring method, here with the list of
        /// recorded runs.
        /// </summary>
        public new List<IQualityTransitionPS> ComputeScore => transitions;

        public QualityTransitionTracker(IQualityDefPS definition) : base(definition)
        {
        }

        protected override void ProcessSample(DateTime start, DateTime end, float latency, float jitter, TimeSpan duration, float score)
        {
            QualityCategoryPS category = QualityCategoryPS.None;
            // Scores under BadScore are Poor, scores from BadScore to under WarningScore are Fair,
            // and the rest are Good; e.g. with 60 and 80, 59 is Poor, 60 is Fair and 80 is Good.
            if (score < definition.BadScore)
            {
                // A window in the same category as the open run changes nothing, so the run
                // continues.
                if (current?.Category == QualityCategoryPS.Poor)
                {
                    return;
                }
                category = QualityCategoryPS.Poor;
            }
            else if (score < definition.WarningScore)
            {
                if (current?.Category == QualityCategoryPS.Fair)
                {
                    return;
                }
                category = QualityCategoryPS.Fair;
            }
            else
            {
                if (current?.Category == QualityCategoryPS.Good)
                {
                    return;
                }
                category = QualityCategoryPS.Good;
            }
            // By default the new run begins at the newest sample's time.
            DateTime transitionTime = end;
            if (current == null)
            {
                // The first run is backdated to the start of its window.
                transitionTime = start;
            }
            else
            {
                // When the new category's enum value is greater than the current one's, the change
                // is placed at the window start instead of its end.
                if (category > current.Category)
                {
                    transitionTime = start;
                }
                // If that time is not after the current run's start, the current run would have no
                // length. It is replaced without being recorded, and the new run inherits its
                // start time.
                if (transitionTime <= current.StartTime)
                {
                    transitionTime = current.StartTime;
                }
                else
                {
                    // Closes the current run at the transition, e.g. a run started at t=4 s and
                    // changing at t=9 s lasts 5 seconds.
                    current.PeriodSeconds = (float)(transitionTime - current.StartTime).TotalSeconds;
                    AddTransition(current);
                }
            }
            // The new run has no length yet; PeriodSeconds is set when it is closed.
            current = new QualityTransitionPS { Category = category, StartTime = transitionTime };
        }

        protected override void Flush(DateTime end)
        {
            if (current == null)
            {
                return;
            }
            // The last run is closed at the flush time, so a gap ends a run even if the next
            // window has the same category.
            current.PeriodSeconds = (float)(end - current.StartTime).TotalSeconds;
            AddTransition(current);
            current = null;
        }

        private void AddTransition(QualityTransitionPS transition)
        {
            // Runs with zero or negative length are dropped.
            if (transition.PeriodSeconds <= 0f)
            {
                return;
            }
            ComputeScore.Add(transition);
        }
    }

    /// <summary>
    /// Keeps the single lowest-scoring window among those scoring under the threshold; ties keep
    /// the earlier window.
    /// </summary>
    public class LowScoreEventRecorder : QualityTrackerBase
    {
        private float threshold;
        /// <summary>
        /// Stays null if no window scores under the threshold.
        /// </summary>
        public IQualityEventPS LowestEvent;

        public LowScoreEventRecorder(float threshold, IQualityDefPS definition) : base(definition)
        {
            this.threshold = threshold;
        }

        protected override void ProcessSample(DateTime start, DateTime end, float latency, float jitter, TimeSpan duration, float score)
        {
            if (score >= threshold)
            {
                return;
            }
            // Only a strictly lower score replaces the stored window.
            if (LowestEvent != null && score >= LowestEvent.QualityScore)
            {
                return;
            }
            double periodSeconds = (end - start).TotalSeconds;
            LowestEvent = new QualityEventPS
            {
                PeriodSeconds = (float)periodSeconds,
                SampleSizeSeconds = (float)sampleWindow.TotalSeconds,
                QualityScore = score,
                StartTime = start,
                LostPacketCount = lostPacketCount,
                TotalLatency = totalLatency,
                LatencyCount = latencyCount,
                TotalJitter = totalJitter,
                JitterCount = jitterCount
            };
        }

        protected override void Flush(DateTime end)
        {
        }
    }

    /// <summary>
    /// Opt-in serialization writes only members explicitly marked for JSON; none are marked in this
    /// class itself.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LatencyCurve : ScoreParameters
    {
        /// <summary>
        /// Eleven preset rows, selected by ApplyCurvePoint from the rounded Limit; row 0 is all
        /// zeros, which makes Interpolate return 0.
        /// </summary>
        private static LatencyCurvePoint[] curvePoints = new LatencyCurvePoint[]
        {
            new LatencyCurvePoint { Offset = 0f, Scale = 0f, Weight = 0f },
            new LatencyCurvePoint { Offset = 25f, Scale = 0.08f, Weight = 1f },
            new LatencyCurvePoint { Offset = 50f, Scale = 0.07f, Weight = 0.8f },
            new LatencyCurvePoint { Offset = 75f, Scale = 0.05f, Weight = 0.8f },
            new LatencyCurvePoint { Offset = 100f, Scale = 0.04f, Weight = 0.8f },
            new LatencyCurvePoint { Offset = 125f, Scale = 0.035f, Weight = 0.8f },
            new LatencyCurvePoint { Offset = 150f, Scale = 0.028f, Weight = 0.7f },
            new LatencyCurvePoint { Offset = 175f, Scale = 0.025f, Weight = 0.7f },
            new LatencyCurvePoint { Offset = 200f, Scale = 0.02f, Weight = 0.6f },
            new LatencyCurvePoint { Offset = 225f, Scale = 0.0185f, Weight = 0.6f },
            new LatencyCurvePoint { Offset = 250f, Scale = 0.017f, Weight = 0.6f }
        };

        /// <summary>
        /// Rebuilds from the source's values; if the source has a non-zero Limit, the preset row
        /// overwrites the copied Offset, Scale and Weight.
        /// </summary>
        public static LatencyCurve Copy(LatencyCurve source)
        {
            return Create(source.Limit, source.Offset, source.Scale, source.Weight);
        }

        /// <summary>
        /// Sets the given values, then lets a non-zero Limit replace them from the preset table.
        /// </summary>
        public static LatencyCurve Create(float? limit, float offset, float scale, float weight)
        {
            LatencyCurve curve = new LatencyCurve { Limit = limit, Offset = offset, Scale = scale, Weight = weight };
            curve.ApplyCurvePoint();
            return curve;
        }

        public void ApplyCurvePoint()
        {
            // A null or zero Limit keeps the explicitly given Offset, Scale and Weight.
            if (!Limit.HasValue || Limit.Value == 0f)
            {
                return;
            }
            // Math.Round rounds halves to even by default, so a Limit of 2.5 picks row 2 and 3.5
            // picks row 4. Values from 11 wrap, so 12 picks row 1, and a Limit of 0.3 rounds to
            // row 0.
            int index = (int)Math.Round((double)Limit.Value) % curvePoints.Length;
            // For a Limit of 3 the row is Offset 75, Scale 0.05 and Weight 0.8.
            LatencyCurvePoint point = curvePoints[index];
            Offset = point.Offset;
            Scale = point.Scale;
            Weight = point.Weight;
        }

        /// <summary>
        /// Two-slope mapping with Offset as the knee: up to it the value is multiplied by Scale,
        /// and above it the excess is multiplied by Weight. With row 1 (25, 0.08, 1), a value of 40
        /// gives 25*0.08 + 15*1 = 17, and 20 gives 1.6.
        /// </summary>
        public float Interpolate(float value)
        {
            // A zero or negative Offset disables the curve.
            if (Offset <= 0f)
            {
                return 0f;
            }
            float result;
            if (value > Offset)
            {
                result = Offset * Scale;
                result += (value - Offset) * Weight;
            }
            else
            {
                result = value * Scale;
            }
            return result;
        }

        public LatencyCurve()
        {
        }

        /// <summary>
        /// One preset row; private, so it is reached only through ApplyCurvePoint.
        /// </summary>
        private class LatencyCurvePoint
        {
            internal float Offset { get; set; }

            internal float Scale { get; set; }

            internal float Weight { get; set; }
        }
    }

    /// <summary>
    /// Same structure and row selection as LatencyCurve, with its own preset table.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JitterCurve : ScoreParameters
    {
        private static JitterCurvePoint[] curvePoints = new JitterCurvePoint[]
        {
            new JitterCurvePoint { Offset = 0f, Scale = 0f, Weight = 0f },
            new JitterCurvePoint { Offset = 30f, Scale = 0.07f, Weight = 0.895f },
            new JitterCurvePoint { Offset = 60f, Scale = 0.05f, Weight = 0.7f },
            new JitterCurvePoint { Offset = 90f, Scale = 0.04f, Weight = 0.55f },
            new JitterCurvePoint { Offset = 120f, Scale = 0.03f, Weight = 0.55f },
            new JitterCurvePoint { Offset = 150f, Scale = 0.025f, Weight = 0.5f },
            new JitterCurvePoint { Offset = 180f, Scale = 0.021f, Weight = 0.5f },
            new JitterCurvePoint { Offset = 210f, Scale = 0.018f, Weight = 0.5f },
            new JitterCurvePoint { Offset = 240f, Scale = 0.016f, Weight = 0.4f },
            new JitterCurvePoint { Offset = 270f, Scale = 0.014f, Weight = 0.4f },
            new JitterCurvePoint { Offset = 300f, Scale = 0.012f, Weight = 0.4f }
        };

        /// <summary>
        /// Private, so outside the class instances come from Create or Copy, which always run
        /// ApplyCurvePoint.
        /// </summary>
        private JitterCurve()
        {
        }

        public static JitterCurve Copy(JitterCurve source)
        {
            return Create(source.Limit, source.Offset, source.Scale, source.Weight);
        }

        public static JitterCurve Create(float? limit, float offset, float scale, float weight)
        {
            JitterCurve curve = new JitterCurve { Limit = limit, Offset = offset, Scale = scale, Weight = weight };
            curve.ApplyCurvePoint();
            return curve;
        }

        public void ApplyCurvePoint()
        {
            if (!Limit.HasValue || Limit.Value == 0f)
            {
                return;
            }
            // Same row selection as LatencyCurve: e.g. a Limit of 2 picks Offset 60, Scale 0.05
            // and Weight 0.7.
            int index = (int)Math.Round((double)Limit.Value) % curvePoints.Length;
            JitterCurvePoint point = curvePoints[index];
            Offset = point.Offset;
            Scale = point.Scale;
            Weight = point.Weight;
        }

        /// <summary>
        /// With row 2, a value of 80 gives 60*0.05 + 20*0.7 = 17, and a value of 50 gives 2.5.
        /// </summary>
        public float Interpolate(float value)
        {
            if (Offset <= 0f)
            {
                return 0f;
            }
            float result;
            if (value > Offset)
            {
                result = Offset * Scale;
                result += (value - Offset) * Weight;
            }
            else
            {
                result = value * Scale;
            }
            return result;
        }

        private class JitterCurvePoint
        {
            internal float Offset { get; set; }

            internal float Scale { get; set; }

            internal float Weight { get; set; }
        }
    }

    /// <summary>
    /// Same structure as LatencyCurve; its presets differ only in Offset, and every row after the
    /// first uses Scale 0.2 and Weight 1.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PacketLossCurve : ScoreParameters
    {
        private static PacketLossCurvePoint[] curvePoints = new PacketLossCurvePoint[]
        {
            new PacketLossCurvePoint { Offset = 0f, Scale = 0f, Weight = 0f },
            new PacketLossCurvePoint { Offset = 2f, Scale = 0.2f, Weight = 1f },
            new PacketLossCurvePoint { Offset = 5f, Scale = 0.2f, Weight = 1f },
            new PacketLossCurvePoint { Offset = 10f, Scale = 0.2f, Weight = 1f },
            new PacketLossCurvePoint { Offset = 15f, Scale = 0.2f, Weight = 1f },
            new PacketLossCurvePoint { Offset = 20f, Scale = 0.2f, Weight = 1f },
            new PacketLossCurvePoint { Offset = 25f, Scale = 0.2f, Weight = 1f },
            new PacketLossCurvePoint { Offset = 30f, Scale = 0.2f, Weight = 1f },
            new PacketLossCurvePoint { Offset = 35f, Scale = 0.2f, Weight = 1f },
            new PacketLossCurvePoint { Offset = 40f, Scale = 0.2f, Weight = 1f },
            new PacketLossCurvePoint { Offset = 45f, Scale = 0.2f, Weight = 1f }
        };

        public static PacketLossCurve Copy(PacketLossCurve source)
        {
            return Create(source.Limit, source.Offset, source.Scale, source.Weight);
        }

        public static PacketLossCurve Create(float? limit, float offset, float scale, float weight)
        {
            PacketLossCurve curve = new PacketLossCurve { Limit = limit, Offset = offset, Scale = scale, Weight = weight };
            curve.ApplyCurvePoint();
            return curve;
        }

        public void ApplyCurvePoint()
        {
            if (!Limit.HasValue || Limit.Value == 0f)
            {
                return;
            }
            // A Limit of 4 picks Offset 15; with that row a value of 20 gives 15*0.2 + 5*1 = 8.
            int index = (int)Math.Round((double)Limit.Value) % curvePoints.Length;
            PacketLossCurvePoint point = curvePoints[index];
            Offset = point.Offset;
            Scale = point.Scale;
            Weight = point.Weight;
        }

        public float Interpolate(float value)
        {
            if (Offset <= 0f)
            {
                return 0f;
            }
            float result;
            if (value > Offset)
            {
                result = Offset * Scale;
                result += (value - Offset) * Weight;
            }
            else
            {
                result = value * Scale;
            }
            return result;
        }

        public PacketLossCurve()
        {
        }

        private class PacketLossCurvePoint
        {
            internal float Offset { get; set; }

            internal float Scale { get; set; }

            internal float Weight { get; set; }
        }
    }
}

namespace App.Metrics
{
    /// <summary>
    /// Sliding-window driver shared by the trackers. Evaluate keeps the window totals in the
    /// protected fields that subclasses snapshot in ProcessSample, and ComputeScore turns those
    /// totals into a score.
    /// </summary>
    public abstract class QualityTrackerBase
    {
        /// <summary>
        /// A window reaches ProcessSample only with more than this many measured or lost samples,
        /// i.e. at least five.
        /// </summary>
        private const int MinimumSampleCount = 4;

        /// <summary>
        /// Set from the first sample read and not reset by Evaluate.
        /// </summary>
        protected DateTime firstSampleTime;
        protected readonly TimeSpan sampleWindow;
        /// <summary>
        /// Used by DegradedPeriodTracker as the limit for short recoveries.
        /// </summary>
        protected readonly TimeSpan dropoutWindow;
        protected readonly IQualityDefPS definition;
        /// <summary>
        /// Running totals for the samples inside the window: Evaluate adds each new sample and
        /// subtracts samples that fall out.
        /// </summary>
        protected int lostPacketCount;
        protected int latencyCount;
        protected int jitterCount;
        protected float totalLatency;
        protected float totalJitter;

        /// <summary>
        /// Called for each window with enough samples: start is the oldest sample time kept, end is
        /// the newest sample time, and score is the window's score.
        /// </summary>
        protected abstract void ProcessSample(DateTime start, DateTime end, float latency, float jitter, TimeSpan duration, float score);

        /// <summary>
        /// Called when a window has too few samples and once after the loop, with the end (time
        /// plus duration) of the latest sample already handled.
        /// </summary>
        protected abstract void Flush(DateTime end);

        protected QualityTrackerBase(IQualityDefPS definition)
        {
            this.definition = definition;
            // Window lengths come from the definition in milliseconds, e.g. 5000 gives a 5 s
            // window.
            sampleWindow = TimeSpan.FromMilliseconds((double)definition.SampleSizeMsec);
            dropoutWindow = TimeSpan.FromMilliseconds((double)definition.DropoutSizeMsec);
        }

        /// <summary>
        /// Loads the samples for level between start and end and walks them in time order. For each
        /// sample it slides the window forward and reports the window to the subclass.
        /// </summary>
        public void Evaluate(CallSession session, MonitoredSampleSet source, int level, DateTime start, DateTime end)
        {
            int bucketCount = 1;
            // Samples are requested as one bucket with half-second ticks.
            long bucketTicks = TimeSpan.FromSeconds(0.5).Ticks;
            int firstIndex, lastIndex;
            // The first attempt runs without the lock; only a null result leads to locking the
            // source and retrying.
            List<TimedEntry> samples = DataPointBucketing.LoadSampleSets(session, source, level, start, end, bucketCount, bucketTicks, out firstIndex, out lastIndex);
            bool lockTaken = false;
            if (samples == null)
            {
                // The lock reason is built from Messages2.QualitySamplesLockReason with the
                // tracker type name and the time range as arguments.
                source.AcquireLock(Messages2.QualitySamplesLockReason, new object[] { GetType().Name, start, end });
                lockTaken = true;
            }
            // The finally block releases the lock only when this call took it, including on the
            // early return below.
            try
            {
                if (samples == null)
                {
                    samples = DataPointBucketing.LoadSampleSets(session, source, level, start, end, bucketCount, bucketTicks, out firstIndex, out lastIndex);
                }
                // With no loaded samples, reads fall back to the source timeline using the indices
                // from the second load; an empty timeline ends the call.
                if (source.Timeline.Count == 0 && samples == null)
                {
                    return;
                }
                // Caches the resolved slot per entry Id so repeated reads skip TryGetSlot. Only
                // stable entries are cached, so unstable ones are resolved again on each read.
                Dictionary<long, ushort> valueCache = new Dictionary<long, ushort>();
                Func<int, (float Value, DateTime Time, TimeSpan Duration)> readSample = index =>
                {
                    TimedEntry sample = samples == null ? source.Timeline.Values[index] : samples[index];
                    ushort slot = 0;
                    if (!valueCache.TryGetValue(sample.Entry.Id, out slot))
                    {
                        if (sample.Entry.TryGetSlot(level, out slot))
                        {
                            if (sample.Entry.IsStable)
                            {
                                valueCache.Add(sample.Entry.Id, slot);
                            }
                        }
                        else
                        {
                            slot = 0;
                            if (sample.Entry.IsStable)
                            {
                                valueCache.Add(sample.Entry.Id, slot);
                            }
                        }
                    }
                    float value;
                    // Slot 0 means the entry has no slot for this level; it reads as Missing, as
                    // does a slot with no host value.
                    if (slot == 0 || !sample.Hosts.TryGetValue(slot, out value))
                    {
                        value = FloatComparer.Missing;
                    }
                    else if (FloatComparer.IsMissing(value) && !FloatComparer.IsLoss(value))
                    {
                        // Missing variants that are not losses collapse to the single Missing
                        // value, while loss markers pass through unchanged.
                        value = FloatComparer.Missing;
                    }
                    return (value, sample.Timestamp, sample.Duration);
                };

                int windowIndex = firstIndex;
                // The window starts at the first sample in range.
                DateTime windowStart = readSample(windowIndex).Time;
                // NaN marks "no previous sample", so the first sample never gets a jitter value.
                float previousValue = float.NaN;
                DateTime lastEnd = default(DateTime);
                for (int index = windowIndex; index <= lastIndex; index++)
                {
                    var current = readSample(index);
                    float value = current.Value;
                    DateTime time = current.Time;
                    TimeSpan duration = current.Duration;
                    if (firstSampleTime == default(DateTime))
                    {
                        firstSampleTime = time;
                    }
                    // Jitter is the absolute change from the previous sample and exists only when
                    // both samples are measured: 40 then 55 gives 15.
                    float jitter = float.NaN;
                    if (FloatComparer.IsLoss(value))
                    {
                        lostPacketCount++;
                    }
                    else if (!FloatComparer.IsMissing(value) && !float.IsNaN(value))
                    {
                        totalLatency += value;
                        latencyCount++;
                        if (!float.IsNaN(previousValue) && !FloatComparer.IsMissing(previousValue))
                        {
                            jitter = Math.Abs(value - previousValue);
                            totalJitter += jitter;
                            jitterCount++;
                        }
                    }
                    // While the window is still shorter than sampleWindow, samples only accumulate
                    // and nothing is reported.
                    if (time - windowStart < sampleWindow)
                    {
                        previousValue = value;
                        lastEnd = time + duration;
                        continue;
                    }
                    // Drops the oldest samples until the oldest remaining one lies within
                    // sampleWindow of the newest, subtracting what each one contributed. Example
                    // with a 5 s window and samples each second from t=0: at t=5 the sample at 0
                    // is removed, and the window starts at 1.
                    while (windowIndex < index)
                    {
                        var oldest = readSample(windowIndex);
                        float oldestValue = oldest.Value;
                        windowStart = oldest.Time;
                        if (time - oldest.Time < sampleWindow)
                        {
                            break;
                        }
                        // A removed sample's jitter was measured against the sample before it, so
                        // that pair is subtracted; the first sample in range had no jitter and is
                        // skipped.
                        int beforeIndex = windowIndex - 1;
                        windowIndex++;
                        if (FloatComparer.IsLoss(oldestValue))
                        {
                            lostPacketCount--;
                        }
                        else if (!FloatComparer.IsMissing(oldestValue) && !float.IsNaN(oldestValue))
                        {
                            totalLatency -= oldestValue;
                            latencyCount--;
                            if (beforeIndex >= firstIndex)
                            {
                                float beforeValue = readSample(beforeIndex).Value;
                                if (!FloatComparer.IsMissing(beforeValue) && !float.IsNaN(beforeValue))
                                {
                                    float removedJitter = Math.Abs(oldestValue - beforeValue);
                                    totalJitter -= removedJitter;
                                    jitterCount--;
                                }
                            }
                        }
                    }
                    // Example: 3 measured and 2 lost make 5, which is enough; a total of 4 flushes
                    // instead, closing any open event or run.
                    if (latencyCount + lostPacketCount > MinimumSampleCount)
                    {
                        // Passes the newest sample's own latency and jitter, which
                        // DegradedPeriodTracker accumulates, together with the whole window's
                        // score.
                        ProcessSample(windowStart, time, value, jitter, duration, ComputeScore());
                    }
                    else
                    {
                        // lastEnd is still the end of the previous sample, so the flush closes
                        // state at the last point the data covered.
                        Flush(lastEnd);
                    }
                    previousValue = value;
                    lastEnd = time + duration;
                }
                // Closes whatever the subclass still holds at the end of the last sample.
                Flush(lastEnd);
            }
            finally
            {
                if (lockTaken)
                {
                    source.ReleaseLock();
                }
            }
        }

        /// <summary>
        /// Scores the current window: latency and jitter are averaged over their own counts, and
        /// loss is a percent of measured plus lost samples. Empty counts give 0 rather than a
        /// division by zero.
        /// </summary>
        protected float ComputeScore()
        {
            float averageLatency = latencyCount > 0 ? totalLatency / latencyCount : 0f;
            float averageJitter = jitterCount > 0 ? totalJitter / jitterCount : 0f;
            int packetCount = lostPacketCount + latencyCount;
            // e.g. 1 lost and 19 measured gives 5 percent.
            float packetLossPercent = packetCount > 0 ? (float)lostPacketCount / (float)packetCount * 100f : 0f;
            return QualityScoring.Score(definition, averageLatency, averageJitter, packetLossPercent);
        }
    }

    public static class QualityScoring
    {
        /// <summary>
        /// Subtracts the three penalties from 100; nothing clamps the result, so large penalties
        /// give a negative score.
        /// </summary>
        public static float Score(this IQualityDefPS definition, float latency, float jitter, float packetLoss)
        {
            float jitterPenalty = 0f;
            float latencyPenalty = Penalty(latency, definition.LatencyFactor.Tolerance, definition.LatencyFactor.GoodMultiple, definition.LatencyFactor.BadMultiple);
            // A NaN jitter skips the jitter penalty; ComputeScore passes 0 instead of NaN when no
            // jitter was measured.
            if (!float.IsNaN(jitter))
            {
                jitterPenalty = Penalty(jitter, definition.JitterFactor.Tolerance, definition.JitterFactor.GoodMultiple, definition.JitterFactor.BadMultiple);
            }
            float packetLossPenalty = Penalty(packetLoss, definition.PacketLossFactor.Tolerance, definition.PacketLossFactor.GoodMultiple, definition.PacketLossFactor.BadMultiple);
            return 100f - latencyPenalty - jitterPenalty - packetLossPenalty;
        }

        /// <summary>
        /// This method and the next two return a single factor's penalty, the same amount Score
        /// subtracts, not 100 minus it.
        /// </summary>
        public static float JitterScore(this IQualityDefPS definition, float jitter)
        {
            return Penalty(jitter, definition.JitterFactor.Tolerance, definition.JitterFactor.GoodMultiple, definition.JitterFactor.BadMultiple);
        }

        public static float PacketLossScore(this IQualityDefPS definition, float packetLoss)
        {
            return Penalty(packetLoss, definition.PacketLossFactor.Tolerance, definition.PacketLossFactor.GoodMultiple, definition.PacketLossFactor.BadMultiple);
        }

        public static float LatencyScore(this IQualityDefPS definition, float latency)
        {
            return Penalty(latency, definition.LatencyFactor.Tolerance, definition.LatencyFactor.GoodMultiple, definition.LatencyFactor.BadMultiple);
        }

        /// <summary>
        /// Two-slope penalty: up to the tolerance each unit costs goodMultiple, and beyond it each
        /// extra unit costs badMultiple. With tolerance 100 and multiples 0.1 and 0.5, a value of
        /// 150 costs 100*0.1 + 50*0.5 = 35, and 80 costs 8.
        /// </summary>
        private static float Penalty(float value, float tolerance, float goodMultiple, float badMultiple)
        {
            // A zero or negative tolerance turns the factor off.
            if (tolerance <= 0f)
            {
                return 0f;
            }
            float penalty = 0f;
            if (value > tolerance)
            {
                penalty = tolerance * goodMultiple;
                penalty += (value - tolerance) * badMultiple;
            }
            else
            {
                penalty = value * goodMultiple;
            }
            return penalty;
        }
    }
}
