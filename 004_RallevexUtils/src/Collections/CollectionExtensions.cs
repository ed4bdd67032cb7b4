using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rallevex.Utils.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// The value under key, or defaultValue when the key is absent.
        /// </summary>
        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key, TValue defaultValue = default(TValue))
        {
            TValue value;
            return self.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Adds the pair and returns the value added.
        /// </summary>
        public static TValue EAdd<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key, TValue value)
        {
            self.Add(key, value);
            return value;
        }

        public static void EAddRange<T>(this ICollection<T> self, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                self.Add(item);
            }
        }

        /// <summary>
        /// The value under key; when absent, creates it with creator and adds it.
        /// </summary>
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key, Func<TKey, TValue> creator)
        {
            TValue value;
            if (!self.TryGetValue(key, out value))
            {
                value = creator(key);
                self.Add(key, value);
            }
            return value;
        }

        public static IDictionary<TKey, TValue> ReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> self)
        {
            return new ReadOnlyDictionary<TKey, TValue>(self);
        }

        public static IList<T> ReadOnly<T>(this IList<T> self)
        {
            return new ReadOnlyCollection<T>(self);
        }

        /// <summary>
        /// A private copy of the dictionary, so later writes to either side do not show in the
        /// other.
        /// </summary>
        public static IDictionary<TKey, TValue> ECopyOnWrite<TKey, TValue>(this IDictionary<TKey, TValue> self)
        {
            return new Dictionary<TKey, TValue>(self);
        }

        /// <summary>
        /// Stable sort in place: items that compare equal keep their order.
        /// </summary>
        public static void EDefinitizedSort<T>(this IList<T> self, Comparison<T> comparison)
        {
            T[] sorted = self.OrderBy(x => x, Comparer<T>.Create(comparison)).ToArray();
            for (int i = 0; i < sorted.Length; i++)
            {
                self[i] = sorted[i];
            }
        }

        /// <summary>
        /// Index of the first item that matches, or -1.
        /// </summary>
        public static int EIndexOf<T>(this IEnumerable<T> self, Func<T, bool> predicate)
        {
            int i = 0;
            foreach (T item in self)
            {
                if (predicate(item)) return i;
                i++;
            }
            return -1;
        }

        public static void EForEach<T>(this IEnumerable<T> self, Action<T> action)
        {
            foreach (T item in self)
            {
                action(item);
            }
        }
    }
}
