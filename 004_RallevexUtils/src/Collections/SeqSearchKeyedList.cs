/*
 * Two List subclasses find an element by a key. The key is taken from each item by a supplied
 * function and matched with a supplied comparison. Neither class orders items itself: items go in
 * through the usual List methods.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.Utils.Collections
{
    public class SeqSearchKeyedList<TKey, TValue> : List<TValue>
    {
        private readonly Func<TValue, TKey> mTrnas;
        private readonly Comparison<TKey> mComparer;

        public SeqSearchKeyedList(Func<TValue, TKey> trans) : this(trans, Comparer<TKey>.Default.Compare) { }
        public SeqSearchKeyedList(Func<TValue, TKey> trans, Comparison<TKey> comp)
        {
            mTrnas = trans;
            mComparer = comp;
        }

        public int IndexOfKey(TKey key)
        {
            // This is a linear scan, so duplicates resolve to the first match and order does not
            // matter.
            for (int i = 0; i < Count; i++)
            {
                int result = mComparer(mTrnas(this[i]), key);
                if (result == 0)
                    return i;
            }
            return -1;
        }
    }

    /// <summary>
    /// Binary search is correct only if the caller keeps items in ascending key order under
    /// mComparer. With duplicate keys, any matching index may be returned.
    /// </summary>
    public class SortedKeyedList<TKey, TValue> : List<TValue>
    {

        private readonly Func<TValue, TKey> mTrnas;
        private readonly Comparison<TKey> mComparer;


        public SortedKeyedList(Func<TValue, TKey> trans, Comparison<TKey> comp)
        {
            mTrnas = trans;
            mComparer = comp;
        }

        public int IndexOfKey(TKey key)
        {
            /* Binary search
             * 
             */
            
            int lo = 0;
            // With Count 0, hi is -1 and the loop never runs, so -1 is returned.
            int hi = Count - 1;

            // http://en.wikipedia.org/wiki/Binary_search_algorithm
            while (lo <= hi) {
                // now it is (lo + hi) / 2 in wiki but it may cause overflow.
                int i = lo + (hi - lo) / 2;

                // With Count 5, the first probe is i = 2. If that item's key is smaller, lo
                // becomes 3 and the next probe is i = 3.
                int result = mComparer(mTrnas(this[i]), key);

                if (result == 0) return i;   // key found
                if (result < 0) lo = i + 1;  // key is in upper half
                else hi = i - 1;  // key is in lower half
            }
            // key not found
            return -1;

        }

        /// <summary>
        /// Unlike IndexOfKey, a missing key throws KeyNotFoundException instead of returning -1.
        /// </summary>
        public new TValue this[TKey key]
        {
            get
            {
                int index = IndexOfKey(key);
                if (index == -1)
                    throw new KeyNotFoundException();
                return this[index];
            }
        }
    }
}
