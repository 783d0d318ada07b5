/*
 * Holds an ordered list of CachedDatabase items and two markers, latest and oldest, under one
 * reader-writer lock. Callers never touch the list directly. Open returns a BucketLease that takes
 * a lock handle when it is created and gives it up on Dispose. Every list operation on the lease
 * goes to the bucket's shared collection. Recursion is allowed, so a thread holding a lease can
 * open a nested one, as FileCache does when Add calls RefreshLatest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using c;

namespace DataAccess
{
	/// <summary>
    /// Список CachedDatabase
    /// Потокобезопасная
    /// Блокировки ставить вручную
    /// </summary>
    public class FileBucket
	{
		private readonly ObservableCollection<CachedDatabase> items = new ObservableCollection<CachedDatabase>();

		private readonly ReaderWriterLockSlim sync = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
		private CachedDatabase oldest;
		private CachedDatabase latest;

		public BucketLease Open()
		{
			return new BucketLease(this);
		}

		public class BucketLease : IList<CachedDatabase>, IDisposable
		{
			private IDisposable lockHandle;
			private FileBucket owner;
			private bool disposed;

			internal BucketLease(FileBucket bucket)
			{
				// The acquired handle is disposed only in Dispose, so each lease must be disposed,
				// as the using blocks in FileCache do.
				lockHandle = Locks.Acquire(bucket.sync);
				owner = bucket;
			}

			internal ObservableCollection<CachedDatabase> Items => owner.items;

			internal CachedDatabase Latest { get => owner.latest; set => owner.latest = value; }
			internal CachedDatabase Oldest { get => owner.oldest; set => owner.oldest = value; }

			private void Dispose(bool disposing)
			{
				if (!disposed)
				{
					if (disposing)
					{
						lockHandle?.Dispose();
						lockHandle = null;
						// Once owner is cleared, any member used after Dispose fails with a
						// NullReferenceException through Items.
						owner = null;
					}

					disposed = true;
				}
			}

			public void Dispose()
			{
				Dispose(true);
			}

			public IEnumerator<CachedDatabase> GetEnumerator()
			{
				return Items.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return ((IEnumerable)Items).GetEnumerator();
			}

			public void Add(CachedDatabase item)
			{
				Items.Add(item);
			}

			public void Clear()
			{
				Items.Clear();
			}

			public bool Contains(CachedDatabase item)
			{
				return Items.Contains(item);
			}

			public void CopyTo(CachedDatabase[] array, int arrayIndex)
			{
				Items.CopyTo(array, arrayIndex);
			}

			public bool Remove(CachedDatabase item)
			{
				return Items.Remove(item);
			}

			public int Count => Items.Count;

			public bool IsReadOnly => false;

			public int IndexOf(CachedDatabase item)
			{
				return Items.IndexOf(item);
			}

			public void Insert(int index, CachedDatabase item)
			{
				Items.Insert(index, item);
			}

			public void RemoveAt(int index)
			{
				Items.RemoveAt(index);
			}

			public CachedDatabase this[int index] { get => Items[index]; set => Items[index] = value; }

			public void RemoveWhere(Predicate<CachedDatabase> match)
			{
				// The matches are copied to a list first, because removing from the collection
				// while enumerating it would throw InvalidOperationException.
				var toRemove = Items.Where(item => match(item)).ToList();
				foreach (var item in toRemove)
				{
					Items.Remove(item);
				}
			}
		}
	}
}
