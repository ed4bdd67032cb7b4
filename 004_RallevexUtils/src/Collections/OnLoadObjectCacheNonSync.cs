/*
 * Lazy per-key cache like the locked variant, but with no locking and no option to skip null
 * results: a miss calls the loader and stores whatever it returns, null included. Callers sharing
 * an instance across threads must synchronize access themselves.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class OnLoadObjectCacheNonSync<TKey, TValue> : IOnLoadObjectCache<TKey, TValue>
	{
		private readonly Func<TKey, TValue> mLoader;

		private readonly IDictionary<TKey, TValue> mHash;

		public OnLoadObjectCacheNonSync(Func<TKey, TValue> loader) : this(loader, new Dictionary<TKey, TValue>())
		{
		}

		public OnLoadObjectCacheNonSync(Func<TKey, TValue> loader, IEqualityComparer<TKey> comparer) : this(loader, new Dictionary<TKey, TValue>(comparer))
		{
		}

		public OnLoadObjectCacheNonSync(Func<TKey, TValue> loader, IDictionary<TKey, TValue> dict)
		{
			PCheck.IsNotNullA(loader, "loader");
			PCheck.IsNotNullA(dict, "dict");
			this.mLoader = loader;
			this.mHash = dict;
		}

		public TValue this[TKey key]
		{
			get
			{
				TValue tvalue;
				if (this.mHash.TryGetValue(key, out tvalue))
				{
					return tvalue;
				}
				tvalue = this.mLoader(key);
				// Add throws if the loader itself added this key to the cache before returning.
				this.mHash.Add(key, tvalue);
				return tvalue;
			}
		}

		public void Remove(TKey key)
		{
			this.mHash.Remove(key);
		}

		public void Clear()
		{
			this.mHash.Clear();
		}

		public void Add(TKey key, TValue value)
		{
			this.mHash.Add(key, value);
		}
	}
}
