using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Caching
{
	/// <summary>
	/// A list kept sorted by key, with its arrays open to subclasses that fill it in bulk.
	/// Callers lock it while they use it.
	/// </summary>
	public class BucketList<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
	{
		protected TKey[] keys = new TKey[0];
		protected TValue[] values = new TValue[0];
		protected int size;
		protected int version;

		private readonly IComparer<TKey> comparer = Comparer<TKey>.Default;

		/// <summary>
		/// Raised after every change of the list.
		/// </summary>
		public event EventHandler<NotifyCollectionChangedAction> CollectionChanged;

		protected void OnCollectionChanged(NotifyCollectionChangedAction action)
		{
			CollectionChanged?.Invoke(this, action);
		}

		public int Count
		{
			get { return size; }
		}

		public ArraySegment<TKey> Keys
		{
			get { return new ArraySegment<TKey>(keys, 0, size); }
		}

		public ArraySegment<TValue> Values
		{
			get { return new ArraySegment<TValue>(values, 0, size); }
		}

		public int Capacity
		{
			get { return keys.Length; }
			set
			{
				if (value < size)
					throw new ArgumentOutOfRangeException(nameof(value));
				Array.Resize(ref keys, value);
				Array.Resize(ref values, value);
			}
		}

		/// <summary>
		/// The index of the key, or the bitwise complement of the index where it would go.
		/// </summary>
		public int IndexOf(TKey key)
		{
			return Array.BinarySearch(keys, 0, size, key, comparer);
		}

		public bool ContainsKey(TKey key)
		{
			return IndexOf(key) >= 0;
		}

		public TValue this[TKey key]
		{
			get
			{
				int index = IndexOf(key);
				if (index < 0)
					throw new KeyNotFoundException();
				return values[index];
			}
			set
			{
				int index = IndexOf(key);
				if (index < 0)
				{
					Insert(~index, key, value);
					return;
				}
				values[index] = value;
				version++;
				OnCollectionChanged(NotifyCollectionChangedAction.Replace);
			}
		}

		public void Add(TKey key, TValue value)
		{
			Add(key, value, null);
		}

		/// <summary>
		/// Adds the value; when the key is taken, hands the key and the value already there to <paramref name="duplicate"/>
		/// (or throws, without one).
		/// </summary>
		public void Add(TKey key, TValue value, Action<TKey, TValue> duplicate)
		{
			int index = IndexOf(key);
			if (index >= 0)
			{
				if (duplicate == null)
					throw new ArgumentException(key + " is already in the list");
				duplicate(key, values[index]);
				return;
			}
			Insert(~index, key, value);
		}

		private void Insert(int index, TKey key, TValue value)
		{
			if (size == keys.Length)
				Capacity = size == 0 ? 4 : size * 2;
			Array.Copy(keys, index, keys, index + 1, size - index);
			Array.Copy(values, index, values, index + 1, size - index);
			keys[index] = key;
			values[index] = value;
			size++;
			version++;
			OnCollectionChanged(NotifyCollectionChangedAction.Add);
		}

		public void RemoveAt(int index)
		{
			RemoveRange(index, 1);
		}

		public void RemoveRange(int index, int count)
		{
			if (index < 0 || count < 0 || index + count > size)
				throw new ArgumentOutOfRangeException(nameof(index));
			Array.Copy(keys, index + count, keys, index, size - index - count);
			Array.Copy(values, index + count, values, index, size - index - count);
			size -= count;
			Array.Clear(keys, size, count);
			Array.Clear(values, size, count);
			version++;
			OnCollectionChanged(NotifyCollectionChangedAction.Remove);
		}

		public void Clear()
		{
			Array.Clear(keys, 0, size);
			Array.Clear(values, 0, size);
			size = 0;
			version++;
			OnCollectionChanged(NotifyCollectionChangedAction.Reset);
		}

		public IEnumerable<TValue> GetRange(int index, int count)
		{
			return new ArraySegment<TValue>(values, index, count);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			for (int i = 0; i < size; i++)
				yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
