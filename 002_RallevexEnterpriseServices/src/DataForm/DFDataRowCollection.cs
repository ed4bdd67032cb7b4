/*
 * Tracks the row count and capacity of a table whose values live in its columns. Inserting or
 * removing a row runs the same operation at the same position on every column, and capacity grows
 * on all columns together before an insert needs room. Rows handed out are DFDataRow objects built
 * from the columns and an index, so each access makes a new one. Only indexed reads, generic
 * enumeration, NewRow, Insert and RemoveAt are supported; the list-editing members of IList and
 * ICollection throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm
{
	[Serializable]
	public class DFDataRowCollection: IList<DFDataRow>, IList
	{
		private readonly DFDataColumnCollection mColumns;
		private int mCount;
		private int mCapacity;

		internal DFDataRowCollection(DFDataColumnCollection columns, int capacity)
		{
			mColumns = columns;
			mCapacity = capacity;
		}

		/// <summary>
		/// Grows to 128 past the current count; with 50 rows filling a capacity of 50, the next
		/// insert sets capacity to 178.
		/// </summary>
		private void IncreaseCapacity()
		{
			SetCapacity(Count + 128);
		}

		private void SetCapacity(int capacity)
		{
			// The new capacity must exceed the current one, so capacity never shrinks.
			PCheck.Assert(capacity > Capacity);

			foreach (IDFDataColumn col in mColumns)
			{
				col.SetCapacity(capacity);
			}

			mCapacity = capacity;
		}

		public DFDataRow this[int index]
		{
			get
			{ 
				PCheck.Assert(index >= 0 && index < Count, "Invalid index {0}", index);
				// Each get builds a new row object for this index, so two reads of the same index
				// give different objects.
				return new DFDataRow(mColumns, index); 
			}
            set
            {throw NotSupported();}
		}

		bool ICollection<DFDataRow>.IsReadOnly
		{
			get { return true; }
		}

		void ICollection<DFDataRow>.Add(DFDataRow item)
		{
            throw new NotSupportedException();
		}

		void ICollection<DFDataRow>.Clear()
		{
            throw NotSupported();
		}

		public bool Contains(DFDataRow item)
		{
			throw NotSupported();
		}

		public void CopyTo(DFDataRow[] array, int arrayIndex)
		{
            throw NotSupported();
		}

        public int Count
		{
			get { return mCount; }
		}

		public IEnumerator<DFDataRow> GetEnumerator()
		{
            // Walks indexes 0 to Count-1 through the indexer, making one new row per step.
            return Enumerable.Range(0, Count).Select(x => this[x]).GetEnumerator();
		}

        IEnumerator IEnumerable.GetEnumerator()
        {
            throw NotSupported();
        }

        internal int Capacity
		{
			get
			{
				return mCapacity;
			}
		}

		public DFDataRow NewRow(IEnumerable rowData)
		{
			var row = NewRow();
			int i = 0;
			foreach (var v in rowData)
			{
				// Values are assigned by position, starting at column 0.
				row[i++] = v;
			}

			return row;
		}

		public DFDataRow NewRow()
		{
			return Insert(Count);
		}

		private void EnsureCapacity()
		{
			if (Count == Capacity)
			{
				IncreaseCapacity();
			}
		}

		public DFDataRow Insert(int index)
		{
			if (index > Count && index <0)
			{
				throw new IndexOutOfRangeException();
			}
			EnsureCapacity();
			foreach (IDFDataColumn col in mColumns)
			{
				col.Insert(index);
			}
			// Count rises only after every column has made room, so the returned index is within
			// range.
			++mCount;
			return new DFDataRow(mColumns, index);
		}

		public void RemoveAt(int index)
		{
            PCheck.Assert(index >= 0 && index < Count, "pos out of Range");
			foreach(IDFDataColumn col in mColumns) col.Remove(index);

			// Every column removes its value at index before Count drops by one.
			--mCount;
		}

        private static Exception NotSupported()
        {
            return new NotSupportedException("DFDataRowCollection不支持此项操作");
        }

		int IList<DFDataRow>.IndexOf(DFDataRow row)
		{
			throw NotSupported();
		}

		void IList<DFDataRow>.Insert(int index, DFDataRow row)
		{
			throw NotSupported();
		}

		bool ICollection<DFDataRow>.Remove(DFDataRow row)
		{
			throw NotSupported();
		}

		int IList.Add(object obj)
		{
			throw NotSupported();
		}

		bool IList.Contains(object obj)
		{
			throw NotSupported();
		}

		void IList.Clear()
		{
			throw NotSupported();
		}

		int IList.IndexOf(object o)
		{
			throw NotSupported();
		}

		void IList.Insert(int index, object o)
		{
			throw NotSupported();
		}

		void IList.Remove(object o)
		{
			throw NotSupported();
		}

		void IList.RemoveAt(int index)
		{
			throw NotSupported();
		}

		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (DFDataRow)value; }
		}

		bool IList.IsReadOnly
		{
			get { return true; }
		}

		bool IList.IsFixedSize
		{
			get { return true; }
		}

		void ICollection.CopyTo(Array array, int index)
		{
			throw NotSupported();
		}

		object ICollection.SyncRoot
		{
			get { return this; }
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}
	}
}
