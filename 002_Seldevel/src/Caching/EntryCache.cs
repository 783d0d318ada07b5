using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using ErrorReporting;

namespace Caching
{
	public class EntryCache
	{
		private long currentId;

		public EntryCache(int startId)
		{
			this.currentId = startId;
		}

		public EntryCache()
		{
		}

		/// <summary>
		/// Gets the ID of the most recently added entry.
		/// </summary>
		public long CurrentId
		{
			get
			{
				return currentId;
			}
		}

		/// <summary>
		/// Returns all of the entries in the order they were added.
		/// </summary>
		public ReadOnlyCollection<CachedEntry> Entries
		{
			get
			{
				return entries.AsReadOnly();
			}
		}

		/// <summary>
		/// All three collections are guarded by locking on this list, so the dictionaries must only
		/// be read or changed while holding it.
		/// </summary>
		private readonly List<CachedEntry> entries = new List<CachedEntry>(4);	// ordered oldest to newest

		private readonly Dictionary<long, CachedEntry> byId = new Dictionary<long, CachedEntry>();
		private readonly Dictionary<long, CachedEntry> byHash = new Dictionary<long, CachedEntry>();

		/// <summary>
		/// Update the counters based on some out-of-sequence new changes
		/// </summary>
		/// <param name="new_id">The new ID that was just accepted.</param>
		public void AdvanceId(long new_id)
		{
			lock (entries)
			{
				// The counter only moves forward; an ID at or below it leaves it unchanged.
				if (currentId < new_id)
				{
					currentId = new_id;
				}
			}
		}

		private long NextId()
		{
			return Interlocked.Increment(ref this.currentId);
		}

		public void Remove(CachedEntry item)
		{
			lock (entries)
			{
				// Unsubscribing first means later key changes on the removed item no longer touch
				// the indexes.
				item.KeysChanged -= new RangeHandler(OnKeysChanged);

				entries.Remove(item);
				byId.Remove(item.Id);
				byHash.Remove(item.Hash);
			}
		}

		private void OnKeysChanged(CachedEntry item, long oldId, long oldHash)
		{
			// Re-keys the indexes after an entry's Id or Hash changed; Dictionary.Add throws if
			// another entry already holds the new key.
			if (item.Id != oldId)
			{
				lock (entries)
				{
					byId.Remove(oldId);
					byId.Add(item.Id, item);
				}
			}
			if (item.Hash != oldHash)
			{
				lock (entries)
				{
					byHash.Remove(oldHash);
					byHash.Add(item.Hash, item);
				}
			}
		}

		public void Clear()
		{
			lock (entries)
			{
				foreach (CachedEntry item in entries)
				{
					item.KeysChanged -= new RangeHandler(OnKeysChanged);
				}
				byId.Clear();
				entries.Clear();
				byHash.Clear();
			}
		}

		/// <summary>
		/// Adds a new entry.
		/// </summary>
		/// <param name="item">The entry to add.</param>
		public void Add(CachedEntry item)
		{
			// A counter of -1 makes Add throw; TryAdd still accepts entries in that state but
			// never moves the counter.
			if (currentId == -1)
				throw new Exception(aka.Messages2.eS());
			lock (entries)
			{
				item.Id = NextId();

				entries.Add(item);
				byId.Add(item.Id, item);
				// Entries with a hash of zero or less stay out of the hash index on insert, so
				// FindByHash cannot find them.
				if (item.Hash > 0)
					byHash.Add(item.Hash, item);

				item.KeysChanged += new RangeHandler(OnKeysChanged);
			}
		}

		/// <summary>
		/// Adds a new entry, or overwrites an old entry, depending on whether
		/// or not the entry ID and address already exist.
		/// </summary>
		/// <param name="item">The entry to add or overwrite.</param>
		/// <returns>True if the entry was added, or an existing 
		/// entry was overwritten. False if not.</returns>
		public bool TryAdd(CachedEntry item)
		{
			lock (entries)
			{
				CachedEntry existing = FindById(item.Id);
				// Same Id and Hash replaces the stored entry with this one (Remove re-enters the
				// same lock, which Monitor allows); same Id with a different Hash is refused.
				if (existing != null && existing.Hash == item.Hash && existing.Id == item.Id)
				{
					if (ReferenceEquals(item, existing))
						return false;
					Remove(existing);
					existing = null;
				}

				if (existing != null)
					return false;

				// element does not exist.................
				if (currentId != -1 && item.Id > currentId)
				{
					// An explicit ID beyond the counter raises it so Add does not hand the ID out
					// again: counter 10, item.Id 15, next Add gets 16.
					currentId = item.Id;
				}

				entries.Add(item);
				item.KeysChanged += new RangeHandler(OnKeysChanged);
				byId.Add(item.Id, item);
				if (item.Hash > 0)
					byHash.Add(item.Hash, item);
				return true;
			}
		}

		public CachedEntry FindByHash(long address_hash)
		{
			lock (entries)
			{
				if (byHash.TryGetValue(address_hash, out CachedEntry rh))
				{
					return rh;
				}

				return null;
			}
		}

		public CachedEntry FindById(long entry_id)
		{
			lock (entries)
			{
				if (byId.TryGetValue(entry_id, out CachedEntry rh))
				{
					return rh;
				}

				return null;
			}
		}

		/// <summary>
		/// The entry covering the same hosts at the same hops, if any.
		/// </summary>
		public CachedEntry FindBySameHosts(RouteHosts hops)
		{
			lock (entries)
			{
				return entries.FirstOrDefault(b => b.Hops.HasSameHosts(hops));
			}
		}

		/// <summary>
		/// Locates either an existing entry covering the same hosts as this one, or else adds this one to the entries and returns this.
		/// </summary>
		/// <param name="item">The entry in question.</param>
		/// <param name="found">True if the returned value is an existing entry, false if this one was added to the entries.</param>
		/// <returns>Either an existing entry covering the same hosts, or else this.</returns>
		public CachedEntry GetOrAdd(CachedEntry item, out bool found)
		{
			lock (entries)
			{
				found = false;
				item.IsStable = true;

				// already exists?
				CachedEntry rh = FindBySameHosts(item.Hops);

				if (rh != null)
				{
					found = true;
					return rh;
				}

				Add(item);

				return item;
			}
		}
	}
}
