namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Keeps the most recently used values up to capacity; a miss calls the loader and stores its
	/// result, dropping the least recently used entry when full. Thread-safe; loaders run under
	/// the lock.
	/// </summary>
	public sealed class LruCache<TKey, TValue>
	{
		private readonly int mCapacity;

		private readonly Func<TKey, TValue> mLoader;

		private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> mMap;

		private readonly LinkedList<KeyValuePair<TKey, TValue>> mList = new LinkedList<KeyValuePair<TKey, TValue>>();

		public LruCache(int capacity) : this(capacity, null, null)
		{
		}

		public LruCache(int capacity, Func<TKey, TValue> loader) : this(capacity, loader, null)
		{
		}

		public LruCache(int capacity, Func<TKey, TValue> loader, IEqualityComparer<TKey> comparer)
		{
			PCheck.Assert(capacity > 0);
			this.mCapacity = capacity;
			this.mLoader = loader;
			this.mMap = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>(comparer ?? EqualityComparer<TKey>.Default);
		}

		/// <summary>
		/// Loads a missing key with the loader given to the constructor.
		/// </summary>
		public TValue this[TKey key]
		{
			get
			{
				return this.Get(key, this.mLoader);
			}
		}

		public TValue Get(TKey key, Func<TKey, TValue> loader)
		{
			lock (this.mList)
			{
				LinkedListNode<KeyValuePair<TKey, TValue>> node;
				if (this.mMap.TryGetValue(key, out node))
				{
					this.mList.Remove(node);
					this.mList.AddFirst(node);
					return node.Value.Value;
				}

				TValue value = loader(key);
				if (this.mMap.Count >= this.mCapacity)
				{
					LinkedListNode<KeyValuePair<TKey, TValue>> last = this.mList.Last;
					this.mList.RemoveLast();
					this.mMap.Remove(last.Value.Key);
				}
				this.mMap.Add(key, this.mList.AddFirst(new KeyValuePair<TKey, TValue>(key, value)));
				return value;
			}
		}

		public void Clear()
		{
			lock (this.mList)
			{
				this.mMap.Clear();
				this.mList.Clear();
			}
		}
	}
}
