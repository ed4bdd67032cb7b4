/*
 * Dictionary lookup with a fallback: a key missing from the inner dictionary is passed to the
 * resolver delegate, and a value it resolves is returned but never stored in the inner dictionary.
 */
namespace Rallevex.Utils.Collections
{
	using System.Collections.Generic;

	public class ResolveBackLookup<TKey, TValue>
	{
		public ResolveBackLookup(IDictionary<TKey, TValue> inner, ResolveBackLookup<TKey, TValue>.ResolveFunc func)
		{
			this.mInner = inner;
			this.mResolver = func;
		}

		public TValue this[TKey key]
		{
			get
			{
				TValue result;
				if (this.TryGetValue(key, out result))
				{
					return result;
				}
				throw new KeyNotFoundException(key.ToString());
			}
		}

		public IDictionary<TKey, TValue> Inner
		{
			get
			{
				return this.mInner;
			}
		}

		public bool TryGetValue(TKey key, out TValue val)
		{
			// Short-circuit or: the resolver runs only on an inner miss, and its out value is what
			// callers receive.
			return this.mInner.TryGetValue(key, out val) || this.mResolver(key, out val);
		}

		/// <summary>
		/// Returns nullValue when neither the dictionary nor the resolver yields a value.
		/// </summary>
		public TValue IfNull(TKey key, TValue nullValue)
		{
			TValue result;
			if (this.TryGetValue(key, out result))
			{
				return result;
			}
			return nullValue;
		}

		private readonly IDictionary<TKey, TValue> mInner;

		private readonly ResolveBackLookup<TKey, TValue>.ResolveFunc mResolver;

		public delegate bool ResolveFunc(TKey key, out TValue val);
	}
}
