using System;
using System.Collections.Generic;
using System.Threading;

namespace DataAccess
{
	/// <summary>
	/// The caches of the process: every minute each drops what has been kept past its time.
	/// </summary>
	public class CacheRegistry
	{
		public static readonly CacheRegistry Instance = new CacheRegistry();

		private readonly List<ICacheItem> items = new List<ICacheItem>();
		private readonly Timer timer;

		private CacheRegistry()
		{
			timer = new Timer(_ => RemoveExpired(), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
		}

		public void Register(ICacheItem item)
		{
			lock (items)
				items.Add(item);
		}

		private void RemoveExpired()
		{
			ICacheItem[] current;
			lock (items)
				current = items.ToArray();
			foreach (ICacheItem item in current)
				item.RemoveExpired();
		}
	}
}
