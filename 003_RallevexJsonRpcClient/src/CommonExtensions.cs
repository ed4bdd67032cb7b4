/*
 * Small standalone extension helpers over sequences, dictionaries and lists, with no shared state.
 */
namespace Rallevex.JsonRpc.Client
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class CommonExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> self, Action<T> action)
        {
            foreach (var item in self)
                action(item);
        }

        public static TValue Get<TKey, TValue>(this IDictionary<TKey, TValue> self,
                            TKey key, TValue defaultValue = default(TValue))
        {
            TValue val;
            return self.TryGetValue(key, out val) ? val : defaultValue;
        }

        public static int IndexOf<T>(this IEnumerable<T> self, Func<T, bool> filter)
        {
            // Counts the items before the first match, then Skip checks that a match follows, so
            // for [3,5,7] with x==5 it returns 1, and with no match it returns -1; the sequence is
            // enumerated twice.
            int count = self.TakeWhile(item => !filter(item)).Count();
            return self.Skip(count).Any() ? count : -1;
        }

        public static bool IsEmpty<T>(this IList<T> self)
        {
            return self.Count == 0;
        }
    }
}
