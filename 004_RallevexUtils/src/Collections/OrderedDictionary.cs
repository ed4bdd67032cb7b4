/*
 * Generic dictionary facade over System.Collections.Specialized.OrderedDictionary that keeps
 * insertion order and adds Insert, RemoveAt and reading by position. Typed members cast keys and
 * values through object on the way out, and several ICollection and IDictionary members throw
 * NotSupportedException. Subclasses can hook OnAdd, which runs before adds made through Add,
 * ICollection.Add, or either indexer setter on a new key, but not through Insert.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;

	[SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly")]
	public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, ICollection<KeyValuePair<TKey, TValue>>, IEnumerable<KeyValuePair<TKey, TValue>>, IDictionary, ICollection, IEnumerable
	{
		public void Add(TKey key, TValue value)
		{
			// OnAdd runs before the insert, so an exception from it leaves the dictionary
			// unchanged; a duplicate key throws from the inner Add only after OnAdd has run.
			this.OnAdd(key, value);
			this.mInner.Add(key, value);
		}

		public bool ContainsKey(TKey key)
		{
			return this.mInner.Contains(key);
		}

		public ICollection<TKey> Keys
		{
			get
			{
				// Returns a snapshot list, so later changes to the dictionary are not reflected
				// and edits to the list don't affect it.
				return new List<TKey>(from TKey x in this.mInner.Keys
				select x);
			}
		}

		public bool Remove(TKey key)
		{
			// The presence check comes first because the inner Remove reports nothing and does
			// nothing for a missing key.
			bool result = this.mInner.Contains(key);
			this.mInner.Remove(key);
			return result;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			if (this.mInner.Contains(key))
			{
				value = (TValue)((object)this.mInner[key]);
				return true;
			}
			value = default(TValue);
			return false;
		}

		public ICollection<TValue> Values
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public TValue this[TKey key]
		{
			get
			{
				// The inner indexer returns null for a missing key, so this getter yields null for
				// reference types and throws on the cast for non-nullable value types, rather than
				// KeyNotFoundException.
				return (TValue)((object)this.mInner[key]);
			}
			set
			{
				// Routing new keys through Add makes them trigger OnAdd; existing keys are
				// replaced in place and keep their position.
				if (!this.mInner.Contains(key))
				{
					this.Add(key, value);
					return;
				}
				this.mInner[key] = value;
			}
		}

		public void Clear()
		{
			this.mInner.Clear();
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			throw new NotSupportedException();
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		public int Count
		{
			get
			{
				return this.mInner.Count;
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
			throw new NotSupportedException();
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			// Converts each DictionaryEntry into a typed pair, in the inner dictionary's order.
			return (from DictionaryEntry p in this.mInner
			select new KeyValuePair<TKey, TValue>((TKey)((object)p.Key), (TValue)((object)p.Value))).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// The non-generic enumerator yields DictionaryEntry items, not KeyValuePair.
			return this.mInner.GetEnumerator();
		}

		/// <summary>
		/// Goes straight to the inner dictionary with untyped arguments, so OnAdd is skipped.
		/// </summary>
		public void Insert(int index, object key, object value)
		{
			this.mInner.Insert(index, key, value);
		}

		public void RemoveAt(int index)
		{
			this.mInner.RemoveAt(index);
		}

		/// <summary>
		/// Reads by position in the current order, so index 0 is the first entry in that order.
		/// </summary>
		public TValue this[int index]
		{
			get
			{
				return (TValue)((object)this.mInner[index]);
			}
		}

		void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
		{
			this.Add(item.Key, item.Value);
		}

		void IDictionary.Add(object key, object value)
		{
			throw new NotSupportedException();
		}

		bool IDictionary.Contains(object key)
		{
			throw new NotSupportedException();
		}

		IDictionaryEnumerator IDictionary.GetEnumerator()
		{
			throw new NotSupportedException();
		}

		bool IDictionary.IsFixedSize
		{
			get
			{
				return false;
			}
		}

		ICollection IDictionary.Keys
		{
			get
			{
				return this.mInner.Keys;
			}
		}

		void IDictionary.Remove(object key)
		{
			this.mInner.Remove(key);
		}

		ICollection IDictionary.Values
		{
			get
			{
				return this.mInner.Values;
			}
		}

		object IDictionary.this[object key]
		{
			get
			{
				return this.mInner[key];
			}
			set
			{
				// Casts the untyped arguments and reuses the typed setter, so new keys still pass
				// through OnAdd.
				this[(TKey)((object)key)] = (TValue)((object)value);
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			throw new NotSupportedException();
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				return this.mInner;
			}
		}

		protected virtual void OnAdd(TKey key, TValue value)
		{
		}

		private OrderedDictionary mInner = new OrderedDictionary();
	}
}
