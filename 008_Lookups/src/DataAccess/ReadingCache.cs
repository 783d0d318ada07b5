using System;
using System.Collections.Generic;
using B;
using C;
using E;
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
			CacheRegistry.A().A((ICacheItem)this.cache);
			this.loader = loader;
		}

		public void Invalidate()
		{
			this.cache.a();
		}

		public List<Reading> GetReadings(long key, DateTime from, DateTime to)
		{
			var cached = this.cache.A(key, (long id) => new ReadingCache.CachedRange
			{
				Readings = this.loader.A(this.deviceId, key, from, to),
				Start = from,
				End = to
			}, (long id, ReadingCache.CachedRange range) => (!(range.Start > from) && !(range.End < to)) ? range : new ReadingCache.CachedRange
			{
				Readings = this.loader.A(this.deviceId, key, from, to),
				Start = from,
				End = to
			});

			List<Reading> list = new List<Reading>(cached.Readings.Count);
			foreach (Reading current in cached.Readings)
			{
				if (current.f() >= from && current.f() <= to)
				{
					list.Add(current);
				}
			}

			List<Reading> result = (from reading in list
							   group reading by reading.f() into readingGroup
							   select readingGroup.First<Reading>() into reading
							   orderby reading.f()
							   select reading).ToList<Reading>();
			return result;
		}

		private class CachedRange
		{
			public List<Reading> Readings { get; set; }

			public DateTime Start { get; set; }

			public DateTime End { get; set; }
		}

	}
}
