/*
 * Wraps a TDict that is only built the first time a write goes through the Dict property. Before
 * that, each read checks mCreated and answers as an empty dictionary without building anything;
 * afterwards, calls pass to the inner dictionary.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Creates its inner TDict only on the first write; until then it reads as empty.
	/// </summary>
	[Serializable]
	public sealed class LazyDictionary<TKey, TValue, TDict> : IDictionary<TKey, TValue> where TDict : IDictionary<TKey, TValue>, new()
	{
		/// <summary>
		/// Meaningful only once mCreated is true, so readers test the flag before touching it.
		/// </summary>
		private TDict mDict;

		/// <summary>
		/// Set once by Dict and never cleared; Clear empties the inner dictionary but keeps it.
		/// </summary>
		private bool mCreated;

		/// <summary>
		/// Only the write paths use this (both Add overloads and the indexer setter), so a
		/// dictionary that is only read never allocates TDict.
		/// </summary>
		private TDict Dict
		{
			get
			{
				if (!this.mCreated)
				{
					this.mDict = new TDict();
					this.mCreated = true;
				}
				return this.mDict;
			}
		}

		public void Add(TKey key, TValue value)
		{
			this.Dict.Add(key, value);
		}

		public bool ContainsKey(TKey key)
		{
			return this.mCreated && this.mDict.ContainsKey(key);
		}

		public ICollection<TKey> Keys
		{
			get
			{
				// Before creation this returns a fresh empty array, which as an ICollection is
				// fixed-size, so adding to it throws rather than reaching this dictionary.
				return this.mCreated ? this.mDict.Keys : new TKey[0];
			}
		}

		public bool Remove(TKey key)
		{
			return this.mCreated && this.mDict.Remove(key);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			if (this.mCreated)
			{
				return this.mDict.TryGetValue(key, out value);
			}
			value = default(TValue);
			return false;
		}

		public ICollection<TValue> Values
		{
			get
			{
				return this.mCreated ? this.mDict.Values : new TValue[0];
			}
		}

		public TValue this[TKey key]
		{
			get
			{
				TValue value;
				// Going through TryGetValue means a read on an uncreated dictionary throws
				// KeyNotFoundException without building it.
				if (!this.TryGetValue(key, out value))
				{
					throw new KeyNotFoundException();
				}
				return value;
			}
			set
			{
				this.Dict[key] = value;
			}
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			this.Dict.Add(item);
		}

		public void Clear()
		{
			if (this.mCreated)
			{
				this.mDict.Clear();
			}
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			return this.mCreated && this.mDict.Contains(item);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			if (this.mCreated)
			{
				this.mDict.CopyTo(array, arrayIndex);
			}
		}

		public int Count
		{
			get
			{
				return this.mCreated ? this.mDict.Count : 0;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			return this.mCreated && this.mDict.Remove(item);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			if (this.mCreated)
			{
				return this.mDict.GetEnumerator();
			}
			// The empty enumerator lets foreach run zero times without creating the inner
			// dictionary.
			return Enumerable.Empty<KeyValuePair<TKey, TValue>>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
