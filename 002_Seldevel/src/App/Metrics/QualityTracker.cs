/*
 * Keeps a sliding time window of quality samples built from timed cache entries and turns their
 * running averages into a Poor, Fair, Good or None category for one context. ProcessSamples walks
 * the entries from where the window last ended and builds each sample with CreateSample. As
 * samples enter and leave the window, AddToTotals and RemoveFromTotals keep running sums, and the
 * averages are scored after each sample. UpdateCategory then applies the ignore, hold and cutoff
 * rules before SetCategory stores the result and raises the category event. SetDefinition sets the
 * window, dropout and ignore spans and resets the window state. The sample list, sums and counts
 * are shared state and change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Remoting;
using Seldevel.Model;

namespace App.Metrics
{
    /// <summary>
    /// Calculates the quality of stream in a specified session.
    /// </summary>
    /// <typeparam name="T">The type that is associated with the client.</typeparam>
    public class QualityTracker<T>
    {
        /// <summary>
        /// Passed to sample-added handlers before the sample is stored or counted, so the window
        /// totals do not yet include it.
        /// </summary>
        public class SampleAddedArgs
        {
            public DateTime Time;

            public T Context;
            public QualityTracker<T> Tracker;
            public QualitySample Sample;
        }

        /// <summary>
        /// Filled after each processed sample; one instance is reused for every call.
        /// </summary>
        public class ScoreUpdatedArgs
        {
            public DateTime Time;

            public T Context;
            public QualityTracker<T> Tracker;
            public QualitySample Sample;
            public float Score;
            public QualityCategoryPS Category;
            public float AverageValue;
            public float AverageDeviation;
            public float ErrorPercent;
            /// <summary>
            /// Valid plus invalid count; missing samples belong to neither.
            /// </summary>
            public int TotalCount;
            public int InvalidCount;
        }

        /// <summary>
        /// Time is when the new category is taken to have begun, which UpdateCategory derives from
        /// earlier per-category times or the window start rather than always the current sample.
        /// </summary>
        public class CategoryChangedArgs
        {
            public QualityCategoryPS Category;

            public DateTime Time;

            public T Context;
            public QualityTracker<T> Tracker;
        }

        /// <summary>
        /// A category other than None needs more than this many counted samples, so at least five.
        /// </summary>
        private const int MinimumSampleCount = 4;
        /// <summary>
        /// Time of the oldest sample still in the window; MinValue until the first sample after
        /// Reset.
        /// </summary>
        private DateTime windowStart;
        /// <summary>
        /// The latest entry time.
        /// </summary>
        private DateTime windowEnd;
        /// <summary>
        /// These four hold the time of the latest sample whose raw computed category was Poor,
        /// Fair, Good or None, before any hold applies; they feed the hold rules and the start
        /// times UpdateCategory reports, and Reset leaves them as they are.
        /// </summary>
        private DateTime lastPoorTime;
        private DateTime lastFairTime;
        private DateTime lastGoodTime;
        private DateTime lastNoneTime;
        /// <summary>
        /// The count of bad entries in the current set.
        /// </summary>
        private int invalidCount;
        /// <summary>
        /// The count of processed entries in the current set.
        /// </summary>
        private int validCount;

        /// <summary>
        /// The count of entries in the current set that have a deviation from their predecessor.
        /// </summary>
        private int deviationCount;
        /// <summary>
        /// The sum of the values of the processed entries in the current set.
        /// </summary>
        private float valueSum;

        /// <summary>
        /// The time at which the current set first held enough entries.
        /// </summary>
        private DateTime? filledSince;
        /// <summary>
        /// Sum of absolute changes between consecutive scored samples, divided by deviationCount
        /// for the average.
        /// </summary>
        private float deviationSum;

        /// <summary>
        /// Window contents keyed by sample time, so the oldest sample sits at index 0 for trimming.
        /// </summary>
        private readonly SampleList samples = new SampleList();
        /// <summary>
        /// While set, samples earlier than this time are exempt from the ignore period after the
        /// window fills.
        /// </summary>
        private DateTime? cutoff;
        public DateTime? GetCutoff() { return cutoff; }
        public void SetCutoff(DateTime? value) { cutoff = value; }

        /// <summary>
        /// Width of the sliding window; samples older than windowEnd minus this span are dropped.
        /// </summary>
        private TimeSpan sampleSize;
        /// <summary>
        /// How long a Poor or Fair result holds the category against another one; never shorter
        /// than sampleSize once a definition is set.
        /// </summary>
        private TimeSpan dropoutSize;
        /// <summary>
        /// The time span after <see cref="filledSince"/> during which the category stays none.
        /// </summary>
        private TimeSpan ignoreAfterNoData;

        /// <summary>
        /// A unique ID to identify the event and associate it with an instance.
        /// This can be any value.
        /// </summary>
        public string SourceName;

        /// <summary>
        /// A value that will be passed as an argument for the events.
        /// </summary>
        public T Context;
        private IQualityDefPS definition;
        public IQualityDefPS GetDefinition() { return definition; }
        /// <summary>
        /// Converts the definition's millisecond settings to spans and then clears the window,
        /// since samples gathered under the old spans no longer fit.
        /// </summary>
        public void SetDefinition(IQualityDefPS value)
        {
            definition = value;
            if (value != null)
            {
                sampleSize = TimeSpan.FromMilliseconds(value.SampleSizeMsec);
                dropoutSize = TimeSpan.FromMilliseconds(value.DropoutSizeMsec);
                ignoreAfterNoData = TimeSpan.FromMilliseconds(value.IgnoreTimeAfterNoDataMsec);

                // Example: a sample size of 60000 ms with a dropout of 10000 ms gives a dropout
                // span of 60 s.
                if (dropoutSize < sampleSize)
                    dropoutSize = sampleSize;
            }
            else
            {
                // Without a definition all three spans fall back to zero.
                sampleSize = TimeSpan.Zero;
                dropoutSize = TimeSpan.Zero;
                ignoreAfterNoData = TimeSpan.Zero;
            }


            // Reset clears samples, sums and bounds but keeps the category and the per-category
            // times.
            Reset();
        }

        /// <summary>
        /// Builds the sample for entries.Values[index] from three parts: a value folded into
        /// Missing unless it is scored or a loss, a duration estimated when the entry has none, and
        /// the absolute change from the previous entry when both are scored.
        /// </summary>
        private QualitySample CreateSample(int index, Caching.TimedEntryIndex entries, AlertClient.NetworkHost host)
        {
            double halfSampleSize = sampleSize.TotalSeconds / 2d;
            Caching.TimedEntry entry = entries.Values[index];

            QualitySample sample = new QualitySample()
            {
                Time = entry.Timestamp
            };

            // A score that counts as missing is folded into the single Missing value, but loss
            // values are kept so AddToTotals can count them as invalid.
            if (!entry.TryGetScore(host, out float value))
                value = Caching.FloatComparer.Missing;
            else if (Caching.FloatComparer.IsMissing(value) && !Caching.FloatComparer.IsLoss(value))
                value = Caching.FloatComparer.Missing;

            sample.Value = value;

            TimeSpan duration = entry.Duration;
            if (duration.TotalSeconds == 0)
            {
                // When the entry is first or dirty, previousGap starts at half the window; if that
                // lies within 0.9 to 5 s, the duration stays zero.
                double previousGap = halfSampleSize;
                if (index > 0 && !entry.IsDirty)
                {
                    duration = entry.Timestamp - entries.Values[index - 1].Timestamp;
                    previousGap = duration.TotalSeconds;
                }

                // When missing or more than double of the normal time
                if (previousGap < 0.9 || previousGap > 5)
                {
                    // Takes whichever of the previous and next gaps lies closer to 2.5 s, falling
                    // back to 2.5 s when the pick is at least half the window. Example with a 60 s
                    // window: a previous gap of 12 s and a next gap of 2 s give 2 s; a previous
                    // gap of 40 s with no next entry picks 30 s, which falls back to 2.5 s.
                    double nextGap = halfSampleSize;
                    if (index + 1 < entries.Count)
                        nextGap = (entries.Values[index + 1].Timestamp - entry.Timestamp).TotalSeconds;

                    double gap = System.Math.Abs(previousGap - 2.5) < System.Math.Abs(nextGap - 2.5) ? previousGap : nextGap;
                    if (gap >= halfSampleSize)
                        gap = 2.5;

                    duration = TimeSpan.FromSeconds(gap);
                }
            }

            sample.Duration = duration;

            // Deviation is recorded only when this value and the previous entry's score are both
            // non-missing; HasPrevious tells the totals whether to count it.
            if (index > 0 && !Caching.FloatComparer.IsMissing(sample.Value))
            {
                Caching.TimedEntry previous = entries.Values[index - 1];

                if (previous.TryGetScore(host, out float previousValue) && !Caching.FloatComparer.IsMissing(previousValue))
                {
                    sample.HasPrevious = true;
                    sample.Deviation = System.Math.Abs(sample.Value - previousValue);
                }
            }
            return sample;
        }

        /// <summary>
        /// Loss samples only raise invalidCount, and NaN or missing samples are ignored. Every
        /// other sample adds to the value sum and, when it has a predecessor, to the deviation sum.
        /// RemoveFromTotals must mirror these rules exactly or the counters drift.
        /// </summary>
        private void AddToTotals(QualitySample sample)
        {
            if (Caching.FloatComparer.IsLoss(sample.Value))
            {
                invalidCount++;
                return;
            }

            if (float.IsNaN(sample.Value) || Caching.FloatComparer.IsMissing(sample.Value))
                return;

            valueSum += sample.Value;
            validCount++;

            if (!sample.HasPrevious)
                return;

            deviationSum += sample.Deviation;
            deviationCount++;
        }

        /// <summary>
        /// Undoes AddToTotals for a sample that leaves the window. It throws InvalidDataException,
        /// with SourceName appended to the message, when a counter it would lower is already zero,
        /// meaning the sample was never added.
        /// </summary>
        private void RemoveFromTotals(QualitySample sample)
        {
            if (Caching.FloatComparer.IsLoss(sample.Value))
            {
                if (invalidCount == 0)
                    throw new InvalidDataException(aka.Messages2.ce() + SourceName);

                invalidCount--;
                return;
            }

            if (float.IsNaN(sample.Value) || Caching.FloatComparer.IsMissing(sample.Value))
                return;

            if (validCount == 0)
                throw new InvalidDataException(aka.Messages2.cF() + SourceName);

            valueSum -= sample.Value;
            validCount--;

            if (!sample.HasPrevious)
                return;

            if (deviationCount == 0)
                throw new InvalidDataException(aka.Messages2.cf() + SourceName);

            deviationSum -= sample.Deviation;
            deviationCount--;
        }

        /// <summary>
        /// Adds a sample-added handler. The combined delegate is stored only if the field still
        /// holds the value it was built from; otherwise the loop retries, so concurrent subscribers
        /// are not lost.
        /// </summary>
        public void AddCategoryChanged(EventHandler<SampleAddedArgs> handler)
        {
            EventHandler<SampleAddedArgs> current = sampleAdded;
            EventHandler<SampleAddedArgs> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<SampleAddedArgs>)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref sampleAdded, combined, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
        /// <summary>
        /// Removes a sample-added handler with the same compare-and-retry loop.
        /// </summary>
        public void RemoveCategoryChanged(EventHandler<SampleAddedArgs> handler)
        {
            EventHandler<SampleAddedArgs> current = sampleAdded;
            EventHandler<SampleAddedArgs> previous;
            do
            {
                previous = current;
                var remaining = (EventHandler<SampleAddedArgs>)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref sampleAdded, remaining, previous);
            }
            while (!ReferenceEquals(current, previous));
        }

        /// <summary>
        /// Adds a score-updated handler with the same compare-and-retry loop.
        /// </summary>
        public void AddCategoryChanged(EventHandler<ScoreUpdatedArgs> handler)
        {
            EventHandler<ScoreUpdatedArgs> current = scoreUpdated;
            EventHandler<ScoreUpdatedArgs> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<ScoreUpdatedArgs>)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref scoreUpdated, combined, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
        /// <summary>
        /// Removes a score-updated handler the same way.
        /// </summary>
        public void RemoveCategoryChanged(EventHandler<ScoreUpdatedArgs> handler)
        {
            EventHandler<ScoreUpdatedArgs> current = scoreUpdated;
            EventHandler<ScoreUpdatedArgs> previous;
            do
            {
                previous = current;
                var remaining = (EventHandler<ScoreUpdatedArgs>)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref scoreUpdated, remaining, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
        /// <summary>
        /// Shared by every score-updated raise and overwritten field by field beforehand.
        /// </summary>
        private ScoreUpdatedArgs scoreUpdatedArgs = new ScoreUpdatedArgs();

        public DateTime GetWindowStart() { return windowStart; }

        public DateTime GetWindowEnd() { return windowEnd; }
        /// <summary>
        /// Moving windowEnd changes where the next ProcessSamples call starts reading entries.
        /// </summary>
        public void SetWindowEnd(DateTime value) { windowEnd = value; }
        private QualityCategoryPS category;
        public QualityCategoryPS GetCategory() { return category; }

        /// <summary>
        /// Handles each entry up to until that is not yet in the window. For each one it raises
        /// sample-added, updates the totals, trims the window, scores the averages, updates the
        /// category and raises score-updated.
        /// </summary>
        public void ProcessSamples(DateTime until, Caching.TimedEntryIndex entries, AlertClient.NetworkHost host)
        {
            int start;
            // An until earlier than the window end starts at the exact entry for until and returns
            // when there is none; the loop then considers only that entry.
            if (until < windowEnd)
            {
                start = entries.IndexOf(until);
                if (start < 0)
                    return;
            }
            else
            {
                // A negative IndexOf result is taken as the complement of the insertion position,
                // so ~start is the first entry after windowEnd. An exact match is skipped as
                // already processed, unless windowEnd is still default.
                start = entries.IndexOf(windowEnd);
                if (start < 0)
                    start = ~start;
                else
                {
                    if (windowEnd != default(DateTime))
                        start++;
                }
            }

            int count = entries.Count;
            for (int index = start; index < count; index++)
            {
                DateTime time = entries.Values[index].Timestamp;
                if (time > until)
                    break;

                // Entries before the window start or already sampled are skipped, so going over
                // the same range again adds nothing.
                if (time < windowStart)
                    continue;

                if (samples.ContainsKey(time))
                    continue;

                QualitySample sample = CreateSample(index, entries, host);
                // Handlers run before the sample is stored, so the window totals do not yet
                // include it.
                if (sampleAdded != null)
                {
                    SampleAddedArgs args = new SampleAddedArgs()
                    {
                        Time = sample.Time,
                        Context = Context,
                        Tracker = this,
                        Sample = sample
                    };

                    sampleAdded(this, args);
                }

                samples[sample.Time] = sample;
                AddToTotals(sample);
                // A sample older than the window end was inserted mid-window, and the sample after
                // it was built against a different predecessor. That following sample is therefore
                // rebuilt from its entry and swapped in, with its old totals removed first.
                if (sample.Time < windowEnd)
                {
                    int position = samples.IndexOfKey(sample.Time);
                    if (position >= 0)
                    {
                        int nextPosition = position + 1;
                        if (nextPosition < samples.Count)
                        {
                            QualitySample next = samples.Values[position + 1];

                            int entryIndex = ((Caching.BucketList<System.DateTime, Caching.TimedEntry>)entries).IndexOf(next.Time);
                            if (entryIndex >= 0)
                            {
                                QualitySample recalculated = CreateSample(entryIndex, entries, host);
                                RemoveFromTotals(next);
                                samples.RemoveAt(nextPosition);

                                AddToTotals(recalculated);
                                samples.Add(recalculated.Time, recalculated);
                            }
                        }
                    }
                }

                // The window end follows the latest processed sample, even when that sample lies
                // before the previous end.
                windowEnd = sample.Time;
                // MinValue equals default(DateTime), so the first sample after Reset opens the
                // window.
                if (windowStart == DateTime.MinValue)
                    windowStart = sample.Time;

                // Trims samples older than one sample size before the window end. Example: a 60 s
                // window ending at 10:01:30 drops every sample before 10:00:30 and moves
                // windowStart to the new first sample.
                while (samples.Count > 0 && samples.Values[0].Time < windowEnd - sampleSize)
                {
                    RemoveFromTotals(samples.Values[0]);
                    samples.RemoveAt(0);

                    windowStart = samples.Values[0].Time;

                    // filledSince marks the first trim made with more than four counted samples;
                    // the ignore period in UpdateCategory runs from this time.
                    if (filledSince == null && validCount + invalidCount > MinimumSampleCount)
                        filledSince = windowEnd;
                }

                // Empty totals give zero averages instead of dividing by zero. Example: 8 valid
                // and 2 invalid samples give an error percent of 2 / 10 × 100 = 20.
                float averageDeviation = deviationCount > 0 ? deviationSum / deviationCount : 0;
                float averageValue = validCount > 0 ? valueSum / validCount : 0;
                float errorPercent = validCount + invalidCount > 0 ? (float)invalidCount / (validCount + invalidCount) * 100 : 0;
                float score = QualityScoring.Score(GetDefinition(), averageValue, averageDeviation, errorPercent);

                QualityCategoryPS newCategory;
                // With enough samples, a score below BadScore is Poor, below WarningScore is Fair,
                // and otherwise Good. Below the minimum the category is None and filledSince is
                // cleared, so the ignore period starts over once the window refills.
                if (validCount + invalidCount > MinimumSampleCount)
                {
                    if (score < definition.BadScore)
                        newCategory = QualityCategoryPS.Poor;
                    else if (score < definition.WarningScore)
                        newCategory = QualityCategoryPS.Fair;
                    else
                        newCategory = QualityCategoryPS.Good;
                }
                else
                {
                    filledSince = null;
                    newCategory = QualityCategoryPS.None;
                }

                // Records the raw category before UpdateCategory applies any hold or ignore rule;
                // any other value throws ArgumentOutOfRangeException.
                switch (newCategory)
                {
                    case QualityCategoryPS.Poor:
                        lastPoorTime = sample.Time;
                        break;
                    case QualityCategoryPS.Fair:
                        lastFairTime = sample.Time;
                        break;
                    case QualityCategoryPS.Good:
                        lastGoodTime = sample.Time;
                        break;
                    case QualityCategoryPS.None:
                        lastNoneTime = sample.Time;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Runs before the score event, so score-updated handlers already see the new
                // category through GetCategory.
                UpdateCategory(newCategory, sample);
                if (scoreUpdated != null)
                {
                    // The shared args object is overwritten here, so a handler that keeps it
                    // across calls will see later values.
                    scoreUpdatedArgs.Score = score;
                    scoreUpdatedArgs.Sample = sample;
                    scoreUpdatedArgs.Tracker = this;
                    scoreUpdatedArgs.Context = Context;
                    scoreUpdatedArgs.Time = sample.Time;
                    scoreUpdatedArgs.AverageDeviation = averageDeviation;
                    scoreUpdatedArgs.AverageValue = averageValue;
                    scoreUpdatedArgs.ErrorPercent = errorPercent;
                    scoreUpdatedArgs.InvalidCount = invalidCount;
                    scoreUpdatedArgs.TotalCount = invalidCount + validCount;
                    scoreUpdatedArgs.Category = newCategory;
                    scoreUpdated(this, scoreUpdatedArgs);
                }
            }
        }

        /// <summary>
        /// Adds a category-changed handler with the same compare-and-retry loop.
        /// </summary>
        public void AddCategoryChanged(EventHandler<CategoryChangedArgs> handler)
        {
            EventHandler<CategoryChangedArgs> current = categoryChanged;
            EventHandler<CategoryChangedArgs> previous;
            do
            {
                previous = current;
                var combined = (EventHandler<CategoryChangedArgs>)Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref categoryChanged, combined, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
        /// <summary>
        /// Removes a category-changed handler the same way.
        /// </summary>
        public void RemoveCategoryChanged(EventHandler<CategoryChangedArgs> handler)
        {
            EventHandler<CategoryChangedArgs> current = categoryChanged;
            EventHandler<CategoryChangedArgs> previous;
            do
            {
                previous = current;
                var remaining = (EventHandler<CategoryChangedArgs>)Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref categoryChanged, remaining, previous);
            }
            while (!ReferenceEquals(current, previous));
        }
        private EventHandler<SampleAddedArgs> sampleAdded;
        private EventHandler<ScoreUpdatedArgs> scoreUpdated;
        private EventHandler<CategoryChangedArgs> categoryChanged;

        /// <summary>
        /// Decides whether the stored category changes and from which time. The ignore rule wins
        /// over the holds, and the Poor hold wins over the Fair hold. The reported time depends on
        /// whether the new category orders above the current one.
        /// </summary>
        private void UpdateCategory(QualityCategoryPS newCategory, QualitySample sample)
        {
            if (GetCategory() == newCategory)
                return;

            // A drop to None is dated just after the latest Poor, Fair or Good result, that time
            // plus this sample's duration, or at this sample when no such result exists.
            if (newCategory == QualityCategoryPS.None)
            {
                DateTime since = new[] { lastPoorTime, lastFairTime, lastGoodTime }.Max();
                if (since == DateTime.MinValue)
                    since = sample.Time;
                else
                    since += sample.Duration;

                SetCategory(newCategory, since);
                return;
            }

            // A hold keeps Poor or Fair when three things are true: the new category orders below
            // it, the current one orders at or above it, and that result was last seen less than
            // dropoutSize ago. Example: a 60 s dropout, last Poor at 10:00:00 and a sample at
            // 10:00:40 keep Poor.
            bool holdPoor = newCategory < QualityCategoryPS.Poor && lastPoorTime + dropoutSize > sample.Time && GetCategory() >= QualityCategoryPS.Poor;
            bool holdFair = newCategory < QualityCategoryPS.Fair && lastFairTime + dropoutSize > sample.Time && GetCategory() >= QualityCategoryPS.Fair;

            // Samples before the cutoff are exempt from the ignore rule below.
            bool beforeCutoff = false;
            if (GetCutoff() != null)
                beforeCutoff = sample.Time < (GetCutoff().GetValueOrDefault());

            // Coming from None, the category stays None while filledSince is unset or until
            // ignoreAfterNoData has passed since it. Example: a 10 s ignore span with filledSince
            // at 10:00:00 keeps None for a sample at 10:00:05.
            bool stillIgnored = GetCategory() == QualityCategoryPS.None && (filledSince == null || filledSince + ignoreAfterNoData > sample.Time);
            if (stillIgnored && !beforeCutoff)
                newCategory = QualityCategoryPS.None;
            else if (holdPoor)
                newCategory = QualityCategoryPS.Poor;
            else if (holdFair)
                newCategory = QualityCategoryPS.Fair;

            if (GetCategory() == newCategory)
                return;

            // A category ordering above the current one is reported as starting at the window
            // start.
            if (newCategory > GetCategory())
            {
                SetCategory(newCategory, windowStart);
                return;
            }

            // Otherwise Fair is dated from the latest Poor or None result and Good from the latest
            // Poor, Fair or None result; any other category leaves the stored one unchanged.
            if (newCategory == QualityCategoryPS.Fair)
            {
                DateTime fairSince = new[] { lastPoorTime, lastNoneTime }.Max();
                SetCategory(newCategory, fairSince);
            }
            else if (newCategory == QualityCategoryPS.Good)
            {
                DateTime goodSince = new[] { lastPoorTime, lastFairTime, lastNoneTime }.Max();
                SetCategory(newCategory, goodSince);
            }
        }

        /// <summary>
        /// Stores the category and raises category-changed with a new args object on each call.
        /// </summary>
        private void SetCategory(QualityCategoryPS newCategory, DateTime time)
        {
            category = newCategory;

            if (categoryChanged != null)
            {
                CategoryChangedArgs args = new CategoryChangedArgs()
                {
                    Category = newCategory,
                    Time = time,
                    Context = Context,
                    Tracker = this
                };

                categoryChanged(this, args);
            }
        }

        /// <summary>
        /// Clears the window, sums, counts and filledSince; the current category, the per-category
        /// times and the cutoff are kept.
        /// </summary>
        public void Reset()
        {
            samples.Clear();
            windowStart = windowEnd = default(DateTime);
            valueSum = validCount = 0;
            deviationSum = deviationCount = 0;
            invalidCount = 0;
            filledSince = null;
        }
    }
}
