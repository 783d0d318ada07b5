/*
 * Caches one device's readings per key for six minutes, loading them through the loader delegate
 * when nothing is cached or the cached range does not cover the request. It then returns only the
 * readings inside the requested window, one per timestamp, in time order.
 */
using System;
using System.Collections.Generic;
using Caching;
using c;
using System.Linq;

namespace DataAccess
{
	public class ReadingCache : ReadingSourceBase
	{
		private const int cacheMaxMinutes = 6;
		private readonly long deviceId;
		private readonly TimedCache<long, ReadingCache.CachedRange> cache;
		private readonly ReadingLoader loader;

		public long SourceId
		{
			get
			{
				return this.deviceId;
			}
		}

		public ReadingCache(long sourceId, ReadingLoader loader)
		{
			this.deviceId = sourceId;
			this.cache = new TimedCache<long, ReadingCache.CachedRange>(TimeSpan.FromMinutes((double)6));
			CacheRegistry.Instance.Register((ICacheItem)this.cache);
			this.loader = loader;
		}

		public void Invalidate()
		{
			this.cache.Clear();
		}

		public List<TimedEntry> GetReadings(long key, DateTime from, DateTime to)
		{
			// A cached range is reused only if it starts at or before from and ends at or after
			// to. For example, cached 10:00–12:00 serves 10:30–11:00, but a request for
			// 09:00–11:00 reloads and replaces it, so each key keeps just its latest range.
			var cached = this.cache.AddOrUpdate(key, (long id) => new ReadingCache.CachedRange
			{
				Readings = this.loader(this.deviceId, key, from, to),
				Start = from,
				End = to
			}, (long id, ReadingCache.CachedRange range) => (!(range.Start > from) && !(range.End < to)) ? range : new ReadingCache.CachedRange
			{
				Readings = this.loader(this.deviceId, key, from, to),
				Start = from,
				End = to
			});

			List<TimedEntry> list = new List<TimedEntry>(cached.Readings.Count);
			foreach (TimedEntry current in cached.Readings)
			{
				if (current.Timestamp >= from && current.Timestamp <= to)
				{
					list.Add(current);
				}
			}

			// Readings that share a timestamp collapse to the first one in list order before
			// sorting.
			List<TimedEntry> result = (from reading in list
							   group reading by reading.Timestamp into readingGroup
							   select readingGroup.First<TimedEntry>() into reading
							   orderby reading.Timestamp
							   select reading).ToList<TimedEntry>();
			return result;
		}

		private class CachedRange
		{
			public List<TimedEntry> Readings { get; set; }

			public DateTime Start { get; set; }

			public DateTime End { get; set; }
		}

	}
}
