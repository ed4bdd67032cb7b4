/*
 * Holds a TList that ForWrite creates on the first write, while ForRead serves reads from mList
 * or, before that, from a shared empty array, so reads never allocate. Clear and Remove test mList
 * directly and do nothing on a list that was never written.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rallevex.Utils.Collections
{
    /// <summary>
    /// A list that creates its TList only on the first write, so the many lists that stay empty
    /// cost nothing. Until then it reads as an empty list.
    /// </summary>
    [Serializable]
    public sealed class LazyList<T, TList> : IList<T> where TList : IList<T>, new()
    {
        /// <summary>
        /// Shared by all instances of the same closed generic type; it has length zero, so nothing
        /// can be stored in it.
        /// </summary>
        private static readonly T[] mEmpty = new T[0];
        private IList<T> mList;

        private IList<T> ForRead
        {
            get { return mList ?? mEmpty; }
        }

        private IList<T> ForWrite
        {
            // Creates and keeps the list on first use; later calls get the same instance.
            get { return mList ?? (mList = new TList()); }
        }

        public int IndexOf(T item)
        {
            return ForRead.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            ForWrite.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            // The call goes through ForWrite first, so even a RemoveAt that fails on an empty list
            // with an out-of-range index has already created TList.
            ForWrite.RemoveAt(index);
        }

        public T this[int index]
        {
            // Before the first write every index is out of range for the empty array, so the get
            // throws.
            get { return ForRead[index]; }
            set { ForWrite[index] = value; }
        }

        public void Add(T item)
        {
            ForWrite.Add(item);
        }

        public void Clear()
        {
            if (mList != null)
            {
                mList.Clear();
            }
        }

        public bool Contains(T item)
        {
            return ForRead.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            ForRead.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return ForRead.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            return mList != null && mList.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ForRead.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
