/*
 * Keeps time-stamped cache entries, each wrapping a shared CachedEntry plus per-host scores, in a
 * collection sorted by timestamp so they can be queried by range. Every assignment to
 * TimedEntry.Entry adjusts the CachedEntry's UseCount, so constructors and clones change that
 * count. A score lookup first has the entry translate a host ID into a slot, then reads HostScores
 * either by position or by key. TimedEntryIndex builds on BucketList keyed by DateTime and works
 * directly on its keys, values, size and version fields for bulk insert, rebuild, binary search
 * and range queries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using AlertClient;
using ErrorReporting;

namespace Caching
{
	public class TimedEntry
	{
		#region Sequence
		private long sequence;
		public long Sequence
		{
			get { return sequence; }
			set { sequence = value; }
		}
		#endregion
		#region Version
		private long version;
		public long Version
		{
			get { return version; }
			set { version = value; }
		}
		#endregion
		#region Entry
		private CachedEntry entry;
		public CachedEntry Entry
		{
			get { return entry; }
			set
			{
				// Assigning the same instance returns here, so UseCount is not lowered and raised
				// again; Clone assigns Entry twice and the second assignment does nothing.
				if (ReferenceEquals(entry, value))
					return;
				// The old entry is released before the new one is counted, which keeps UseCount
				// equal to the number of TimedEntry objects that hold it.
				if (entry != null)
				{
					entry.UseCount--;
				}
				entry = value;
				if (entry != null)
				{
					entry.UseCount++;
				}
			}
		}
		#endregion
		#region IsActive
		private bool isActive;
		public bool IsActive
		{
			get { return isActive; }
			set { isActive = value; }
		}
		#endregion
		#region IsPinned
		private bool isPinned;
		public bool IsPinned
		{
			get { return isPinned; }
			set { isPinned = value; }
		}
		#endregion
		#region IsDirty
		private bool isDirty;
		public bool IsDirty
		{
			get { return isDirty; }
			set { isDirty = value; }
		}
		#endregion
		#region IsLocked
		private bool isLocked;
		public bool IsLocked
		{
			get { return isLocked; }
			set { isLocked = value; }
		}
		#endregion
		#region Timestamp
		private DateTime timestamp;
		public DateTime Timestamp
		{
			get { return timestamp; }
			set { timestamp = value; }
		}
		#endregion
		#region Duration
		private TimeSpan duration;
		public TimeSpan Duration
		{
			get { return duration; }
			set { duration = value; }
		}
		#endregion
		#region Hosts
		private HostScores hosts;
		public HostScores Hosts
		{
			get { return hosts; }
			set { hosts = value; }
		}

		/// <summary>
		///  Gets the score of the specified host
		/// </summary>
		/// <param name="host">Defines the score</param>
		/// <param name="reading">Out: the score</param>
		public bool TryGetScore(NetworkHost host, out float reading)
		{
			// The host ID is translated to a slot by the cached entry, and the score table is read
			// only when a slot exists.
			if (Entry.TryGetSlot(host.HostID, out ushort value))
			{
				// Pinned entries read without locking; other entries lock the HostScores instance,
				// which Clone shares between copies.
				if (IsPinned)
					return TryGetScoreAt(value, out reading);
				lock (Hosts)
				{
					return TryGetScoreAt(value, out reading);
				}

			}
			reading = 0;
			return false;
		}
		private bool TryGetScoreAt(ushort index, out float reading)
		{
			// Slots are 1-based, so for a stable entry slot 3 reads Values[2]; a slot outside
			// 1..Count falls through to a lookup keyed by the slot number.
			if (entry.IsStable && index > 0 && index <= Hosts.Count)
			{
				reading = Hosts.Values[index - 1];  // Index starts at 1 <-> -1
				return true;
			}
			if (Hosts.TryGetValue(index, out reading))
				return true;
			return false;
		}
		/// <summary>
		///  Gets the score for given host
		/// </summary>
		/// <param name="host">Defines host ID</param>
		public float GetScore(NetworkHost host)
		{
			// look for host score
			if (TryGetScore(host, out float result))
				return result;
			// An unknown host gives the Missing sentinel instead of throwing.
			return FloatComparer.Missing;
		}
		public string FormatScore(ushort id)
		{
			// Hosts is indexed by the id as given, without translating it to a slot first.
			return ScoreFormat.Format(Hosts[id], 2, aka.Messages2.aJ(), null);
		}
		#endregion

		public TimedEntry()
		{}

		/// <summary>
		/// Creates a clone
		/// </summary>
		public TimedEntry Clone()
		{
			// The copy is shallow: Hosts is the same instance, and the shared Entry raises
			// UseCount once.
			TimedEntry clone = new TimedEntry
			{
				Entry = entry,
			};
			clone.Version = Version;
			clone.Hosts = Hosts;
			clone.IsPinned = IsPinned;
			clone.IsDirty = IsDirty;
			clone.IsActive = IsActive;
			clone.Entry = Entry;
			clone.Timestamp = Timestamp;
			clone.Duration = Duration;
			clone.Sequence = Sequence;
			clone.IsLocked = IsLocked;
			return clone;
		}

		public TimedEntry(bool isDirty, DateTime timestamp, TimeSpan timespan, CachedEntry cachedEntry)
		{
			if (cachedEntry == null)
				throw new Exception(aka.Messages2.eT());
			// A timestamp with no kind keeps its ticks and is marked UTC, while a Local timestamp
			// is rejected.
			if (timestamp.Kind == DateTimeKind.Unspecified)
			{
				timestamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
			}
			if (timestamp.Kind != DateTimeKind.Utc)
				throw new Exception(string.Format(aka.Messages2.et(), timestamp.Kind));

			IsDirty = isDirty;
			Timestamp = timestamp;
			Duration = timespan;
			Entry = cachedEntry;

			// The score table is sized from the hops of the cached entry's route.
			Hosts = HostScores.ForRoute(cachedEntry.Hops);

		}
		public TimedEntry(CachedEntry cachedEntry)
		{
			if (cachedEntry == null)
				throw new Exception(aka.Messages2.eU());
			IsDirty = false;
			// Entries built this way start clean, at DateTime.MinValue, with zero duration.
			Timestamp = DateTime.MinValue;
			Duration = TimeSpan.Zero;
			
			Entry = cachedEntry;

			Hosts = HostScores.ForRoute(cachedEntry.Hops);
		}
	}
	public class TimedEntryIndex : BucketList<DateTime, TimedEntry>
	{
		#region Cache
		private CachedEntry cache;
		public CachedEntry Cache
		{
			get { return cache; }
			set { cache = value; }
		}
		#endregion

		#region TryInsert
		public bool TryInsert(TimedEntry reading)
		{
			bool inserted = true;
			// If the timestamp is already taken, the reading is moved one tick later and inserted
			// again, recursing until it finds a free key; false tells the caller that the stored
			// timestamp changed.
			Add(reading.Timestamp, reading, (ts, r2) =>
			{
				reading.Timestamp = reading.Timestamp.AddTicks(1);
				TryInsert(reading);
				inserted = false;
			});
			return inserted;
		}
		#endregion

		#region AddRange
		public void AddRange(List<TimedEntry> readings)
		{
			// The first and last timestamps of the batch must both be absent and fall in the same
			// gap between existing keys, so the whole batch goes in at one insertion point.
			int index = IndexOf(readings[0].Timestamp);
			int index2 = IndexOf(readings[readings.Count - 1].Timestamp);

			if (index > -1)
				throw new ArgumentException(aka.Messages2.eu());
			if (index2 > -1)
				throw new ArgumentException(aka.Messages2.eV());
			if (index2 != index)
				throw new ArgumentException(aka.Messages2.ev());

			// OK now do the insert at the given index
			int ins_index = ~index;

			// New arrays hold the existing items plus the batch.
			DateTime[] tickss = new DateTime[size + readings.Count];
			TimedEntry[] readingss = new TimedEntry[size + readings.Count];

			if (size > 0)
			{
				// The existing prefix is copied and the suffix shifted by the batch size; for
				// example, with size 5, insertion point 2 and 3 readings, old items 2–4 move to
				// 5–7 and the batch fills 2–4.
				Array.Copy(keys, 0, tickss, 0, ins_index);
				Array.Copy(values, 0, readingss, 0, ins_index);
				Array.Copy(keys, ins_index, tickss, ins_index + readings.Count, size - ins_index);
				Array.Copy(values, ins_index, readingss, ins_index + readings.Count, size - ins_index);
			}

			for (int i = 0; i < readings.Count; i++)
			{
				tickss[ins_index + i] = readings[i].Timestamp;
				readingss[ins_index + i] = readings[i];
			}

			// sanity check:
			for (int i = 0; i < tickss.Length; i++)
			{
				// Keys must rise strictly across the merged array. On failure the exception
				// carries the insertion point, the size, the batch count and the offending pair,
				// and the index is left unchanged because the arrays have not been swapped in yet.
				if (i > 0 && tickss[i] <= tickss[i - 1])
				{
					var e = new ArgumentException(aka.Messages2.eW());

					e.Data.Add(aka.Messages2.ew(), ins_index);
					e.Data.Add(aka.Messages2.eX(), size);
					e.Data.Add(aka.Messages2.ex(), readings.Count);
					e.Data.Add(aka.Messages2.eY(), string.Format(aka.Messages2.ey(), i, tickss[i], i - 1, tickss[i - 1]));

					throw e;
				}
			}

			// ok, it's safe, we can add the readings now
			keys = tickss;
			values = readingss;
			size += readings.Count;
			// Bumping version and raising Reset tell enumerators and listeners that the whole
			// collection changed.
			version++;

			OnCollectionChanged(NotifyCollectionChangedAction.Reset);
		}
		public void Rebuild(List<TimedEntry> readings)
		{
			// combine them...
			List<TimedEntry> items = Values.ToList();
			items.AddRange(readings);
			// The merge is sorted by timestamp, and duplicate timestamps are kept, not rejected.
			TimedEntry[] a = items.OrderBy(c => c.Timestamp).ToArray();
			keys = a.Select(c => c.Timestamp).ToArray();
			values = a;
			size = a.Length;
			version++;
			OnCollectionChanged(NotifyCollectionChangedAction.Reset);
		}
		#endregion

		#region IndexOf
		/// <summary>
		/// Binary search returns either the match or the complement of the insertion point; for
		/// keys [10,20,30], searching 25 ends with min 2 and returns -3.
		/// </summary>
		public int IndexOf(DateTime timestamp)
		{
			int min = 0;
			int max = Count - 1;

			while (min <= max)
			{
				int i = min + (max - min) / 2;

				if (timestamp < Keys[i])
					max = i - 1;
				else if ((timestamp) > Keys[i])
					min = i + 1;
				else return i;
			}

			return ~min;
		}
		public int AddAll(IEnumerable<TimedEntry> readings)
		{
			int a = 0;
			foreach (var r in readings)
			{
				// Timestamps that are already present are skipped, and the returned value counts
				// those skips.
				if (!ContainsKey(r.Timestamp))
					Add(r.Timestamp, r);
				else a++;
			}
			return a;
		}
		#endregion

		#region Indices
		/// <summary>
		/// Gets start (start), and end index (start + count) given date range.
		/// </summary>
		/// <param name="start">The start time</param>
		/// <param name="end">The end time</param>
		/// <param name="first_index">Returns the index for the first reading.</param>
		/// <param name="last_index">Returns the index of the last reading.</param>
		public void FindRange(DateTime start, DateTime end, out int first_index, out int last_index)
		{
			// [optimization] - is our start later than the last?
			if (Count == 0 || (start - Keys[Count - 1]) > TimeSpan.Zero)
			{
				// When start is after the last key, or the index is empty, first is past last,
				// which signals an empty range.
				first_index = Count;
				last_index = Count - 1;
				return;
			}

			first_index = IndexOf(start);
			last_index = IndexOf(end);
			// if the first item was not found - then IndexOf returns the first index we can take
			if (first_index < 0)
				first_index = ~first_index;
			// last index was not found too?
			if (last_index < 0)
				last_index = ~last_index;
			// first index past the end
			if (first_index == Count)
				first_index = 0;
			// last index past the end
			if (last_index == Count)
				last_index = Count - 1;

			// If the last candidate is dirty and its window start (Timestamp minus Duration) is
			// after end, it is dropped; for example, an entry at 10:00 with 5 minutes duration and
			// an end of 9:50 starts at 9:55, so it is excluded.
			TimedEntry rh = Values[last_index];
			if (rh.IsDirty)
			{
				// [optimization section] - is our end too early?
				DateTime test = rh.Timestamp, test2 = (test - rh.Duration);
				if ((end - test2) < TimeSpan.Zero)
				{
					last_index = last_index - 1;
				}
			}
			// An empty range is reported as -1 for both indexes.
			if (last_index < first_index)
				last_index = first_index = -1;
		}
		#endregion

		#region Constructors

		/// <summary>
		/// constructor
		/// </summary>
		public TimedEntryIndex()
		{
			Cache = null;
		}
		#endregion

		#region GetReadings
		public IEnumerable<TimedEntry> Between(DateTime start, DateTime end)
		{
			// The scan starts at the match or insertion point and counts keys in the half-open
			// range [start, end), stopping at the first key at or after end.
			int after = IndexOf(start);
			int i_start = ((after >= 0) ? after : ~after);
			int found_first_match = -1;
			int count_this = 0;
			for (int i = i_start; i < Count; ++i)
			{
				DateTime val = Keys[i];
				if (val >= end)
					break;
				if (val >= start && val < end)
				{
					if (found_first_match == -1)
						found_first_match = i;
					count_this += 1;
				}
			}
			// When nothing matches, an empty range is returned.
			if (found_first_match < 0)
				return this.GetRange(0, 0);
			return this.GetRange(found_first_match, count_this);
		}
		#endregion
	}
}
