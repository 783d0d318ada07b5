/*
 * Hands out one shared object per string key, creating it on first request and returning the same
 * instance afterwards.
 */
using System.Collections.Concurrent;

namespace DataAccess
{
	internal class KeyedValueCache
	{
		private readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

		public object this[string key]
		{
			get { return values.GetOrAdd(key, k => new object()); }
		}
	}
}
