using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace DataAccess
{
	/// <summary>
	/// Values by key, each kept for the given time after it was last made or updated.
	/// </summary>
	public class TimedCache<TKey, TValue> : ICacheItem
	{
		private readonly TimeSpan lifetime;
		private readonly Dictionary<TKey, (TValue Value, DateTime Stored)> entries = new Dictionary<TKey, (TValue, DateTime)>();

		public TimedCache(TimeSpan lifetime)
		{
			this.lifetime = lifetime;
		}

		/// <summary>
		/// The value made by add when the key has none, else the one update makes from the held value.
		/// </summary>
		public TValue AddOrUpdate(TKey key, Func<TKey, TValue> add, Func<TKey, TValue, TValue> update)
		{
			lock (entries)
			{
				TValue value = entries.TryGetValue(key, out var entry) ? update(key, entry.Value) : add(key);
				entries[key] = (value, Clock.UtcNow);
				return value;
			}
		}

		public void Clear()
		{
			lock (entries)
				entries.Clear();
		}

		public void RemoveExpired()
		{
			lock (entries)
				foreach (TKey key in entries.Where(entry => Clock.UtcNow - entry.Value.Stored > lifetime).Select(entry => entry.Key).ToList())
					entries.Remove(key);
		}
	}
}
