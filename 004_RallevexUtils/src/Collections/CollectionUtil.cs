/*
 * Builds read-only list and dictionary wrappers: the two factories wrap a fresh empty store, while
 * ReadOnly wraps the caller's array itself.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Rallevex.Utils.Collections
{
    public static class CollectionUtil
    {
        /// <summary>
        /// An empty, read-only dictionary.
        /// </summary>
        public static IDictionary<TKey, TValue> GetNullDictionary<TKey, TValue>()
        {
            return new ReadOnlyDictionary<TKey, TValue>(new Dictionary<TKey, TValue>());
        }

        /// <summary>
        /// An empty, read-only list.
        /// </summary>
        public static IList<T> GetNullList<T>()
        {
            return new ReadOnlyCollection<T>(new T[0]);
        }

        public static IList<T> ReadOnly<T>(T[] array)
        {
            // Writes to the array still show through the wrapper; only writes made through the
            // wrapper are refused.
            return new ReadOnlyCollection<T>(array);
        }
    }
}
