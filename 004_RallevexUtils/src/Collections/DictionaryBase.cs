/*
 * Forwards each IDictionary member to the wrapped dictionary. Add, both Removes, Clear and the
 * indexer setter call OnChange first; reads, CopyTo, Keys, Values and enumeration do not.
 * IsReadOnly is left for the subclass to report.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;

	/// <summary>
	/// Wraps a dictionary; OnChange runs before every change, so a subclass can refuse it by
	/// throwing.
	/// </summary>
	[Serializable]
	public abstract class DictionaryBase<TKey, TValue> : IDictionary<TKey, TValue>
	{
		private readonly IDictionary<TKey, TValue> mInner;

		protected DictionaryBase(IDictionary<TKey, TValue> inner)
		{
			PCheck.IsNotNullA(inner, "inner");
			this.mInner = inner;
		}

		protected abstract void OnChange();

		public abstract bool IsReadOnly { get; }

		public void Add(TKey key, TValue value)
		{
			// OnChange runs even when Add then fails on a duplicate key, so it sees attempted
			// changes, not only successful ones.
			this.OnChange();
			this.mInner.Add(key, value);
		}

		public bool ContainsKey(TKey key)
		{
			return this.mInner.ContainsKey(key);
		}

		public ICollection<TKey> Keys
		{
			get
			{
				return this.mInner.Keys;
			}
		}

		public bool Remove(TKey key)
		{
			this.OnChange();
			// OnChange is called even when the key is absent and Remove returns false.
			return this.mInner.Remove(key);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return this.mInner.TryGetValue(key, out value);
		}

		public ICollection<TValue> Values
		{
			get
			{
				return this.mInner.Values;
			}
		}

		public TValue this[TKey key]
		{
			get
			{
				return this.mInner[key];
			}
			set
			{
				// The setter both adds and replaces entries and calls OnChange in either case; the
				// getter keeps the inner indexer's behaviour for a missing key.
				this.OnChange();
				this.mInner[key] = value;
			}
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			this.OnChange();
			this.mInner.Add(item);
		}

		public void Clear()
		{
			this.OnChange();
			this.mInner.Clear();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return this.mInner.Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			this.mInner.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get
			{
				return this.mInner.Count;
			}
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			this.OnChange();
			return this.mInner.Remove(item);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			return this.mInner.GetEnumerator();
		}

		/// <summary>
		/// The non-generic enumerator is the generic one, so both walk the inner dictionary.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
