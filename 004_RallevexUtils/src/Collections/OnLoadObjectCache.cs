/*
 * Loads values lazily per key through a loader delegate and caches them in a dictionary, with
 * every access serialized by locking that dictionary. The indexer returns a cached value, or calls
 * the loader and stores what it returns; Add, Remove and Clear edit the cache directly under the
 * same lock.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections.Generic;

	public sealed class OnLoadObjectCache<TKey, TValue> : IOnLoadObjectCache<TKey, TValue>
	{
		private readonly Func<TKey, TValue> mLoader;

		/// <summary>
		/// When true, a null loader result is returned as default and not cached, so the next
		/// lookup for that key calls the loader again.
		/// </summary>
		private readonly bool mIgnoreEmpty;

		private readonly IDictionary<TKey, TValue> mHash;

		public OnLoadObjectCache(Func<TKey, TValue> loader) : this(loader, false)
		{
		}

		public OnLoadObjectCache(Func<TKey, TValue> loader, bool ignoreEmpty) : this(loader, new Dictionary<TKey, TValue>(), ignoreEmpty)
		{
		}

		public OnLoadObjectCache(Func<TKey, TValue> loader, IEqualityComparer<TKey> comparer) : this(loader, new Dictionary<TKey, TValue>(comparer), false)
		{
		}

		/// <summary>
		/// The supplied dictionary is used as is and also serves as the lock object.
		/// </summary>
		public OnLoadObjectCache(Func<TKey, TValue> loader, IDictionary<TKey, TValue> dict, bool ignoreEmpty)
		{
			PCheck.IsNotNullA(loader, "loader");
			PCheck.IsNotNullA(dict, "dict");
			this.mLoader = loader;
			this.mHash = dict;
			this.mIgnoreEmpty = ignoreEmpty;
		}

		public TValue this[TKey key]
		{
			get
			{
				TValue result;
				lock (this.mHash)
				{
					if (this.mHash.TryGetValue(key, out result))
					{
						return result;
					}
					// The loader runs inside the lock, so other callers wait until it returns.
					result = this.mLoader(key);
					if (!object.ReferenceEquals(result, null) || !this.mIgnoreEmpty)
					{
						this.mHash.Add(key, result);
						return result;
					}
				}
				return default(TValue);
			}
		}

		public void Remove(TKey key)
		{
			lock (this.mHash)
			{
				this.mHash.Remove(key);
			}
		}

		public void Clear()
		{
			lock (this.mHash)
			{
				this.mHash.Clear();
			}
		}

		public void Add(TKey key, TValue value)
		{
			lock (this.mHash)
			{
				this.mHash.Add(key, value);
			}
		}
	}
}
