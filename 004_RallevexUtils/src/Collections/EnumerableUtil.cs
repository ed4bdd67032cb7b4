using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rallevex.Utils.Collections
{
    public static class EnumerableUtil
    {
        /// <summary>
        /// An empty sequence.
        /// </summary>
        public static IEnumerable<T> Null<T>()
        {
            return Enumerable.Empty<T>();
        }

        public static bool EIsEmpty(this IEnumerable self)
        {
            IEnumerator e = self.GetEnumerator();
            try
            {
                return !e.MoveNext();
            }
            finally
            {
                var d = e as IDisposable;
                if (d != null) d.Dispose();
            }
        }

        /// <summary>
        /// Pairs the items of both sequences by position; stops at the end of the shorter one.
        /// </summary>
        public static IEnumerable<Tuple<T1, T2>> TupleZip<T1, T2>(IEnumerable<T1> first, IEnumerable<T2> second)
        {
            return first.Zip(second, Tuple.Create);
        }
    }
}
