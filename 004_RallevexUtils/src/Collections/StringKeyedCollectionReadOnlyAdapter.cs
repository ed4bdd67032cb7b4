/*
 * Presents a list of TSrc items as a read-only list of TDest with lookup by name. Enumeration,
 * Count and positional reads pass through to the wrapped list, so later changes to it show
 * through. Each mutating member, plus Contains, CopyTo and IndexOf for items, throws
 * NotSupportedException. Name lookup scans the list in order and compares names ordinally.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	public sealed class StringKeyedCollectionReadOnlyAdapter<TSrc, TDest> : IStringKeyedCollection<TDest>, IList<TDest>, ICollection<TDest>, IEnumerable<TDest>, IEnumerable where TSrc : TDest where TDest : INamedItem
	{
		public StringKeyedCollectionReadOnlyAdapter(IList<TSrc> collections)
		{
			this.mCollections = collections;
		}

		public IEnumerator<TDest> GetEnumerator()
		{
			// Cast is an upcast here because TSrc derives from TDest.
			return this.mCollections.Cast<TDest>().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		public void Add(TDest item)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			throw new NotSupportedException();
		}

		public bool Contains(TDest item)
		{
			throw new NotSupportedException();
		}

		public void CopyTo(TDest[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		public bool Remove(TDest item)
		{
			throw new NotSupportedException();
		}

		public int Count
		{
			get
			{
				return this.mCollections.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return true;
			}
		}

		public int IndexOf(TDest item)
		{
			throw new NotSupportedException();
		}

		public void Insert(int index, TDest item)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		TDest IList<TDest>.this[int index]
		{
			get
			{
				// Reachable only through an IList<TDest> reference, since this indexer is an
				// explicit implementation.
				return this.mCollections[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public TDest this[string key]
		{
			get
			{
				TDest result;
				if (this.TryGetValue(key, out result))
				{
					return result;
				}
				// The message, formatted with the key, reports that no element of that name
				// exists.
				throw new RallevexLibException("找不到名为'{0}'的元素", new object[]
				{
					key
				});
			}
		}

		public bool Contains(string key)
		{
			return this.IndexByKey(key) != -1;
		}

		/// <summary>
		/// Returns the first index whose Name equals key under case-sensitive ordinal comparison,
		/// or -1; with duplicate names the earliest wins, e.g. names a, b, a give index 0 for a.
		/// </summary>
		private int IndexByKey(string key)
		{
			for (int i = 0; i < this.mCollections.Count; i++)
			{
				if (StringComparer.Ordinal.Equals(this.mCollections[i].Name, key))
				{
					return i;
				}
			}
			return -1;
		}

		public bool TryGetValue(string key, out TDest item)
		{
			int num = this.IndexByKey(key);
			if (num == -1)
			{
				item = default(TDest);
				return false;
			}
			item = this.mCollections[num];
			return true;
		}

		private readonly IList<TSrc> mCollections;
	}
}
