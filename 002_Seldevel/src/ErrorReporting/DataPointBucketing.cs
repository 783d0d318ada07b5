/*
 * Turns one host's monitored samples into fixed-length time buckets of latency, with an optional
 * jitter value per bucket. GetBuckets asks LoadSampleSets for an index range. A null list back
 * means the indices point into the sample set's own timeline, which GetBuckets then reads again
 * while holding the set's lock. A non-null list merges persisted samples with local ones and is
 * read without the lock. Buckets are built by walking the range from newest to oldest, and jitter
 * is then averaged from per-sample latency deltas; HostDifferenceMask separately packs per-slot
 * host differences between two cached entries into a bit mask.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;
using Seldevel.Utils;
using AlertClient;
using Archive;
using Caching;


namespace ErrorReporting {
    public static class DataPointBucketing {
        /// <summary>
        /// Returns one bucket per period that holds kept samples, nearest to end first, and no
        /// bucket for empty periods. Period is in DateTime ticks, since it divides a tick
        /// difference. A non-positive period, or an empty timeline with no list returned, yields a
        /// result built with no buckets.
        /// </summary>
        public static IDataPointBuckets GetBuckets(CallSession session, MonitoredSampleSet sampleSet, int hostId, DateTime start, DateTime end, long period, bool withJitter) {
            if (period <= 0) {
                return new IcmpSockets.Eq();
            }

            int lookback = withJitter ? 16 : 2; // Requirement to reach back samples to get jitter of each bucket.
            int startIndex;
            int endIndex;
            List<TimedEntry> samples = LoadSampleSets (session, sampleSet, hostId, start, end, lookback, period, out startIndex, out endIndex);
            if (sampleSet.Timeline.Count == 0 && samples == null) {
                return new IcmpSockets.Eq();
            }

            // This is only a capacity hint: a one-hour range with a one-minute period of
            // 600,000,000 ticks gives 60.
            int capacity = (int)((end - start).Ticks / period);
            List<IDataPointBucket> buckets = new List<IDataPointBucket> (capacity);

            bool locked = false;
            if (samples == null) {
                sampleSet.AcquireLock (aka.Messages2.eB (), start, end);
                locked = true;
            }

            try {
                if (samples == null) { // If retrieving the data from the local samples.
                    // Reload under the lock so startIndex and endIndex match the timeline being
                    // read. Monitor is re-entrant, so the BeginOperation inside LoadSampleSets
                    // does not block this thread. If the state changed meanwhile, this call may
                    // return a list instead, and the code below then reads that list.
                    samples = LoadSampleSets (session, sampleSet, hostId, start, end, lookback, period, out startIndex, out endIndex);
                }

                // Caches the host's slot per entry Id, but only for entries flagged IsStable; slot
                // 0 means the host has no slot there, and such misses are cached too.
                Dictionary<long, ushort> hostSlots = new Dictionary<long, ushort> ();
                // The int.MinValue unit number makes the first kept sample open a new bucket.
                DataPointBucket current = new DataPointBucket { UnitNumber = int.MinValue };
                float[] deltas = null;
                int deltaOffset = -1;
                if (withJitter) { // Get all the latencies first so we can add Jitter to them after.
                    // Deltas start up to 16 samples before startIndex so the oldest bucket's
                    // jitter window can reach past it. With an empty list endIndex is -1 and the
                    // array is empty.
                    deltaOffset = Math.Max (0, startIndex - 16);
                    deltas = new float[endIndex - deltaOffset + 1];
                    float previous = -1;
                    for (int index = deltaOffset; index <= endIndex; index ++) {
                        TimedEntry entry = (samples == null ? sampleSet.Timeline.Values[index] : samples[index]);
                        ushort slot = 0;
                        if (!hostSlots.TryGetValue (entry.Entry.Id, out slot)) {
                            if (!entry.Entry.TryGetSlot(hostId, out slot)) {
                                slot = 0;
                                if (entry.Entry.IsStable) {
                                    hostSlots.Add (entry.Entry.Id, slot);
                                }
                            } else if (entry.Entry.IsStable) {
                                hostSlots.Add (entry.Entry.Id, slot);
                            }
                        }

                        float latency;
                        if (slot == 0 || !entry.Hosts.TryGetValue (slot, out latency)) {
                            latency = FloatComparer.Missing;
                        }

                        float delta = float.NaN;
                        // A delta needs this and the previous latency both non-negative; latencies
                        // 10, 14, 11 give NaN, 4, 3. The value of previous is updated on every
                        // sample, so a sample failing the test also breaks the pair with its
                        // successor.
                        if (latency >= 0 && previous >= 0) {
                            delta = Math.Abs (latency - previous);
                        }

                        previous = latency;
                        deltas [index - deltaOffset] = delta;
                    }
                }

                for (int index = endIndex; index >= startIndex; index --) {
                    TimedEntry entry = (samples == null ? sampleSet.Timeline.Values[index] : samples[index]);
                    ushort slot;
                    if (!hostSlots.TryGetValue (entry.Entry.Id, out slot)) {
                        if (!entry.Entry.TryGetSlot(hostId, out slot)) {
                            slot = 0;
                            if (entry.Entry.IsStable) {
                                hostSlots.Add (entry.Entry.Id, slot);
                            }
                        } else if (entry.Entry.IsStable) {
                            hostSlots.Add (entry.Entry.Id, slot);
                        }
                    }

                    DataPointBucket bucket;
                    // This counts whole periods from the sample's period floor to end: with end
                    // 12:00 and a one-minute period, a sample at 11:57:30 floors to 11:57 and gets
                    // unit 3.
                    int unitNumber = (int)((end - entry.Timestamp.FloorToWholePeriod (period)).Ticks / period);
                    float latency;
                    if (slot == 0 || !entry.Hosts.TryGetValue (slot, out latency)) {
                        // Samples without a latency for this host are dropped unless pinned, and
                        // pinned ones count with the Missing marker.
                        if (!entry.IsPinned) {
                            continue;
                        }

                        latency = FloatComparer.Missing;
                    }

                    if (unitNumber == current.UnitNumber) {
                        bucket = current;
                    } else {
                        // A new bucket takes the newest sample's latency and index;
                        // SampleSetIndexEnd stays fixed while SampleSetIndexStart moves down with
                        // each added sample.
                        bucket = new DataPointBucket { FirstLatency = latency, IsStartTrace = entry.IsDirty, SampleSetIndexEnd = index, UnitNumber = unitNumber };
                        current = bucket;
                        buckets.Add (bucket);
                    }

                    bucket.Period = period;
                    bucket.AddLatency (latency);
                    bucket.IsStartTrace |= entry.IsDirty;
                    bucket.SampleSetIndexStart = index;
                }

                if (withJitter) {
                    for (int bucketIndex = 0; bucketIndex < buckets.Count; bucketIndex ++) {
                        DataPointBucket bucket = buckets [bucketIndex] as DataPointBucket;
                        // The window covers at least 16 samples ending at the bucket's newest
                        // index, so a small bucket reaches back before itself: End 40 and Start 37
                        // use deltas of indices 40 down to 25.
                        int span = Math.Max (16, bucket.SampleSetIndexEnd - bucket.SampleSetIndexStart);
                        float sum = 0;
                        float count = 0;
                        int step;
                        for (step = 0; step < span; step ++) {
                            int deltaIndex = (bucket.SampleSetIndexEnd - step) - deltaOffset;
                            if (deltaIndex >= 0 && deltaIndex < deltas.Length) {
                                float delta = deltas [deltaIndex];
                                if (!float.IsNaN (delta)) {
                                    sum += delta;
                                    count ++;
                                }
                            }
                        }

                        // Jitter is the mean absolute change, or 0 when the window held no valid
                        // delta.
                        bucket.Jitter = (count == 0 ? 0 : (sum / count));
                    }
                }

                return new IcmpSockets.Eq (buckets);
            } finally  {
                if (locked) {
                    sampleSet.ReleaseLock ();
                }
            }
        }

        /// <summary>
        /// Finds the samples for start to end. When start is after the first local sample, it only
        /// widens the timeline indices and returns null. Otherwise it fetches persisted samples up
        /// to the first local sample and appends the local ones the fetch does not cover. It
        /// returns that list with indices spanning all of it.
        /// </summary>
        public static List<TimedEntry> LoadSampleSets(CallSession session, MonitoredSampleSet sampleSet, int hostId, DateTime start, DateTime end, int lookback, long period, out int startIndex, out int endIndex) {
            Hosts targetHosts = new Hosts (null);
            targetHosts.SetTargetHostForShortDataLoad (session.Hosts.GetHostByHostID (hostId));
            targetHosts.IsTemporaryForShortDataLoad = true;

            List<TimedEntry> combined = null;
            DateTime lookbackStart = session.GetDataTemporals ().End.AddHours (- LookbackHours);
            bool rangeLoaded = false;
            // The session is asked to load only when end reaches the local samples, with two
            // minutes' slack, and lies after the LookbackHours boundary; the load starts no
            // earlier than that boundary.
            if (end.AddMinutes (2) > sampleSet.FirstSampleTime && end > lookbackStart) {
                session.EnsureSampleRangeLoaded (start < lookbackStart ? lookbackStart : start, end, lookback, -1);
                rangeLoaded = true;
            }

            using (sampleSet.BeginOperation (aka.Messages2.eb ())) {
                sampleSet.Timeline.FindRange (start, end, out startIndex, out endIndex);

                if (startIndex < 0) {
                    startIndex = 0;
                }

                if (start > sampleSet.FirstSampleTime) {
                    while (endIndex + 1 < sampleSet.Timeline.Count && sampleSet.Timeline.Keys[endIndex + 1].Ticks < end.Ticks) {
                        endIndex ++;
                    }

                    long firstPeriod = -1;
                    // This pulls in the whole period of the sample just before the range: with a
                    // one-minute period and earlier samples at 9:58:10, 9:59:05 and 9:59:40, both
                    // 9:59 samples are added and 9:58:10 is not.
                    for (int index = startIndex - 1; index >= 0; index --) {
                        long ticks = sampleSet.Timeline.Keys[index].FloorToWholePeriod (period).Ticks;
                        if (firstPeriod == -1) {
                            firstPeriod = ticks;
                        }

                        if (firstPeriod != ticks) {
                            break;
                        }

                        startIndex = index;
                    }
                    
                    long lastPeriod = -1;
                    for (int index = endIndex + 1; index < sampleSet.Timeline.Count; index ++) {
                        long ticks = sampleSet.Timeline.Keys[index].FloorToWholePeriod (period).Ticks;
                        if (lastPeriod == -1) {
                            lastPeriod = ticks;
                        }

                        if (lastPeriod != ticks) {
                            break;
                        }

                        endIndex = index;
                    }

                    // Null tells GetBuckets the indices refer to sampleSet.Timeline.
                    return null;
                }

                if (endIndex > 0 || (endIndex == 0 && sampleSet.Timeline.Keys[0] <= end)) {
                    combined = new List<TimedEntry> (endIndex - startIndex);
                    if (!rangeLoaded) {
                        // Without a session load, record a fetch starting at start, replacing
                        // recorded fetches that start later.
                        lock (session.RecentFetches) {
                            session.RecentFetches.RemoveAll (times => times.GetCreated () > start);
                            FileTimes fetchTimes = new FileTimes ();
                            fetchTimes.SetModified (Utils.Clock.UtcNow);
                            fetchTimes.SetCreated (start);
                            session.RecentFetches.Add (fetchTimes);
                        }
                    }

                    combined.AddRange (sampleSet.Timeline.Values.Take (endIndex + 1));
                }

                // Clamp end so the persisted fetch covers only time before the local samples.
                end = (sampleSet.FirstSampleTime < end ? sampleSet.FirstSampleTime : end);
            }

            List<TimedEntry> fetched = session.PersistenceInterface.GetSamplesInRange (sampleSet, targetHosts, start, end);

            if (combined == null) {
                startIndex = 0;
                endIndex = fetched.Count - 1;
                return fetched;
            }

            if (fetched.Any()) {
                DateTime lastFetched = fetched.Last().Timestamp;
                int overlap = 0;
                // Drop local samples at or before the last fetched timestamp so none repeat, then
                // put the fetched ones in front.
                for (; overlap < combined.Count && combined[overlap].Timestamp <= lastFetched; overlap ++) {}
                if (overlap > 0) {
                    combined.RemoveRange (0, overlap);
                }

                combined.InsertRange (0, fetched);
            }

            startIndex = 0;
            endIndex = combined.Count - 1;
            return combined;
        }
        
        /// <summary>
        /// Hours back from the session's data end after which LoadSampleSets no longer asks the
        /// session to load; shared and writable.
        /// </summary>
        public static int LookbackHours = 24;

        /// <summary>
        /// Sets bit slot-1 for each hop slot whose host differs. A null entry marks every slot, and
        /// equal Ids mark none. Otherwise a slot past either hop list, or with differing HostIDs,
        /// is marked. The eight-byte buffer holds at most 64 slots. On a little-endian machine,
        /// differences at slots 1 and 3 return 5.
        /// </summary>
        internal static long HostDifferenceMask(CachedEntry first, CachedEntry second) {
            int count = Math.Max (first != null ? first.Hops.Count () : 0, second != null ? second.Hops.Count () : 0);
            BitArray differences = new BitArray (count);
            if (first == null || second == null) {
                for (int index = 0; index < count; index ++) {
                    differences [index] = true;
                }
            } else if (first.Id != second.Id) {
                for (ushort slot = 1; slot < count + 1; slot ++) {
                    if (slot > first.Hops.Count () || slot > second.Hops.Count ()) {
                        differences [slot - 1] = true;
                    } else {
                        differences [slot - 1] = first.Hops[slot]?.HostID != second.Hops[slot]?.HostID;
                    }
                }
            }

            byte[] bytes = new byte[8];
            differences.CopyTo (bytes, 0);
            return BitConverter.ToInt64 (bytes, 0);
        }
    }
}
