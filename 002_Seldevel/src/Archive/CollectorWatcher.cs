/*
 * Prunes old samples from each collector session's timeline and then drops cached entries that
 * nothing refers to any more. The constructor starts a long-running worker. The worker wakes every
 * 30 seconds, or sooner when wakeEvent is set, asks sessionProvider for the current sessions and
 * runs ProcessCollector on each. Release runs the same pass for one session on the caller's
 * thread. Under a free license the timeline is cut down toward its newest 1000 entries after the
 * older ones are copied out; otherwise the cutoff is ten minutes back, moved earlier by recent
 * fetches. Failures go to errorHandler and do not stop the loop.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlertClient;
using Caching;
using ErrorReporting;
using Utils;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Utils;

namespace Archive
{
    public class CollectorWatcher
    {
        /// <summary>
        /// Upper bound on the wait between sweeps; setting wakeEvent starts a sweep earlier.
        /// </summary>
        private const double PollIntervalSeconds = 30.0;

        /// <summary>
        /// In non-free mode, recent fetches last modified more than this many seconds ago are
        /// discarded and no longer hold the cutoff back.
        /// </summary>
        private const double PendingExpirySeconds = 120.0;

        /// <summary>
        /// Default age limit: timeline entries keyed before now minus 600 seconds are candidates
        /// for removal.
        /// </summary>
        private const double LookbackSeconds = 600.0;

        private readonly Func<CallSession[]> sessionProvider;

        private readonly AutoResetEvent wakeEvent;

        private readonly CancellationTokenSource cancellation;

        private readonly Func<LicenseStatusMode> licenseModeProvider;

        private readonly Action<Exception> errorHandler;

        private readonly Task worker;

        /// <summary>
        /// A public delegate field, not an event, so any assignment replaces earlier handlers. It
        /// is called on the sweeping thread while the sample set's lock is held, with the session,
        /// the cutoff and the list of entries still referenced. Entries a handler adds to that list
        /// are also kept by the store cleanup that follows.
        /// </summary>
        public Action<CallSession, DateTime, System.Collections.Generic.List<CachedEntry>> Pruned;

        public CollectorWatcher(CancellationTokenSource cancellation, AutoResetEvent wakeEvent, Action<Exception> errorHandler, Func<LicenseStatusMode> licenseModeProvider, Func<CallSession[]> sessionProvider)
        {
            this.cancellation = cancellation;
            this.wakeEvent = wakeEvent;
            this.sessionProvider = sessionProvider;
            this.licenseModeProvider = licenseModeProvider;
            this.errorHandler = errorHandler;
            // Started last so the worker sees every field already assigned; sweeping begins as
            // soon as the object is built, with no separate start call.
            worker = Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        private void Run()
        {
            FileWatch.Logger.Log(aka.Messages2.GU());
            while (!cancellation.IsCancellationRequested)
            {
                // Returns either when signalled or after 30 seconds; both lead to a sweep unless
                // cancellation was requested meanwhile.
                wakeEvent.WaitOne(TimeSpan.FromSeconds(PollIntervalSeconds));
                try
                {
                    // Checked again after the wait, so cancelling and then setting wakeEvent ends
                    // the loop at once without one more sweep.
                    if (cancellation.IsCancellationRequested)
                    {
                        break;
                    }

                    CallSession[] array = sessionProvider();
                    foreach (CallSession session in array)
                    {
                        ProcessCollector(session);
                    }
                }
                catch (Exception obj)
                {
                    // ProcessCollector reports its own failures, so this mainly catches a failing
                    // sessionProvider; the loop keeps running afterwards.
                    errorHandler(obj);
                }
            }
        }

        /// <summary>
        /// The collector's samples loaded for a while (an export) may go as the watcher's rules say, now.
        /// </summary>
        public void Release(CallSession session)
        {
            // Runs synchronously on the caller's thread, independent of the 30-second schedule.
            ProcessCollector(session);
        }

        public void ProcessCollector(CallSession session)
        {
            try
            {
                TimedEntry entry = null;
                if (session.GetStatus() == CollectorStatus.Closed)
                {
                    return;
                }

                // Probes the sample set's monitor for up to 2 seconds; if another thread holds it
                // longer, this session is skipped until the next sweep. The monitor is released
                // right away, and the set's own AcquireLock guards the actual work.
                if (!System.Threading.Monitor.TryEnter(session.SampleSet, TimeSpan.FromSeconds(2.0)))
                {
                    return;
                }

                System.Threading.Monitor.Exit(session.SampleSet);
                session.SampleSet.AcquireLock(aka.Messages2.Gu());
                try
                {
                    // Starting cutoff is now minus 600 seconds; the branches below may move it.
                    DateTime dateTime = Clock.UtcNow - TimeSpan.FromSeconds(LookbackSeconds);
                    if (licenseModeProvider() == LicenseStatusMode.Free)
                    {
                        using (session.SampleSet.BeginOperation(aka.Messages2.GV()))
                        {
                            // With 1500 entries the boundary is index 500. Entries keyed from the
                            // Unix epoch up to one second before its key are copied out through
                            // CopyHops, and its key becomes the cutoff, replacing the 600-second
                            // default.
                            if (session.SampleSet.Timeline.Count > 1000)
                            {
                                TimedEntry boundary = session.SampleSet.Timeline.Values[session.SampleSet.Timeline.Count - 1000];
                                if (!boundary.IsDirty)
                                {
                                    boundary.IsDirty = true;
                                }

                                dateTime = session.SampleSet.Timeline.Keys[session.SampleSet.Timeline.Count - 1000];
                                session.PersistenceInterface.CopyHops(session.SampleSet, session.Hosts, DateTimeExtensions.FromUnixTime(0L), dateTime - TimeSpan.FromSeconds(1.0));
                            }
                            else if (session.SampleSet.Timeline.Count > 0)
                            {
                                // With 1 to 1000 entries the cutoff points at the first entry's
                                // timestamp; with none, the 600-second default stands.
                                dateTime = session.SampleSet.Timeline.Values[0].Timestamp;
                            }
                        }

                        lock (session.RecentFetches)
                        {
                            // In free mode recent fetches never hold pruning back, so the list is
                            // emptied.
                            session.RecentFetches.Clear();
                        }
                    }
                    else
                    {
                        lock (session.RecentFetches)
                        {
                            session.RecentFetches.RemoveAll(times => Clock.UtcNow - times.GetModified() > TimeSpan.FromSeconds(PendingExpirySeconds));
                            if (session.RecentFetches.Count > 0)
                            {
                                // Takes the smaller of the current cutoff and the earliest
                                // creation time among the remaining fetches, so entries from that
                                // time onward stay.
                                dateTime = new DateTime[1]
                                {
                                    dateTime
                                }.Concat(new DateTime[1]
                                {
                                    session.RecentFetches.Min(times => times.GetCreated())
                                }).Min();
                            }
                        }
                    }

                    // A negative result is decoded with ~num and reduced by one to step to the
                    // entry before the cutoff: -4 gives ~(-4) = 3 and num = 2, while -1 gives num
                    // = -1.
                    int num = session.SampleSet.Timeline.IndexOf(dateTime);
                    if (num < 0)
                    {
                        num = ~num - 1;
                        if (num == session.SampleSet.Timeline.Count)
                        {
                            return;
                        }
                    }

                    // A num of -1 means the cutoff precedes every entry: nothing is removed,
                    // Pruned is not raised and the store is not cleaned.
                    if (num > -1)
                    {
                        // Walks back to the nearest pinned entry with a non-zero Version, which
                        // becomes the new first entry. Index 0 is never inspected, and if no such
                        // entry is found num ends at 0 and nothing is removed. Example: num = 5,
                        // entries 5 and 4 unpinned and entry 3 pinned with Version 7 gives
                        // RemoveRange(0, 3).
                        while (num > 0)
                        {
                            entry = session.SampleSet.Timeline.Values[num];
                            if (entry.Version != 0L && entry.IsPinned)
                            {
                                break;
                            }

                            num--;
                        }

                        if (num > 0)
                        {
                            ((BucketList<DateTime, TimedEntry>)session.SampleSet.Timeline).RemoveRange(0, num);
                            // Shrinks spare room: capacity 5000 with 1200 entries left has 3800
                            // spare, which is over 1000, so capacity becomes 2200. The casts throw
                            // InvalidCastException if Timeline is not a BucketList, and that
                            // reaches errorHandler.
                            if (((BucketList<DateTime, TimedEntry>)session.SampleSet.Timeline).Capacity - session.SampleSet.Timeline.Count > 1000)
                            {
                                ((BucketList<DateTime, TimedEntry>)session.SampleSet.Timeline).Capacity = session.SampleSet.Timeline.Count + 1000;
                            }
                        }

                        // The distinct cached entries still referenced by the remaining timeline;
                        // Pruned handlers see this list before the pinned routes are added.
                        System.Collections.Generic.List<CachedEntry> list = (from timed in session.SampleSet.Timeline.Values
                            select timed.Entry).Distinct().ToList();
                        Pruned?.Invoke(session, dateTime, list);
                        lock (session.PinnedRoutes)
                        {
                            // Pinned routes are kept even when no timeline entry refers to them.
                            list.AddRange(session.PinnedRoutes);
                            var hashSet = list.ToImmutableHashSet();
                            // Iterates over a copy so removals do not disturb the enumeration.
                            // Entries with a Hash of 0 are never removed here, and membership uses
                            // CachedEntry's own equality.
                            foreach (CachedEntry item in session.SampleSet.SampleStore.Entries.ToList())
                            {
                                if (item.Hash != 0L && !hashSet.Contains(item))
                                {
                                    session.SampleSet.SampleStore.Remove(item);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on every exit after AcquireLock, including the early return.
                    session.SampleSet.ReleaseLock();
                }
            }
            catch (Exception obj)
            {
                // The error is reported and swallowed, so one failing session does not stop the
                // sweep over the rest.
                errorHandler(obj);
            }
        }
    }
}
