/*
 * Static helpers for building, slicing, copying, sorting and shuffling arrays, several of them as
 * extension methods.
 */
using System;

namespace Rallevex.Utils.Collections
{
    public static class ArrayUtil
    {
        public static T[] Init<T>(int len, T val)
        {
            var arr = new T[len];
            for (int i = 0; i < arr.Length; i++)
                arr[i] = val;
            return arr;
        }
        /// <summary>
        /// The factory is called once per element, in index order.
        /// </summary>
        public static T[] Init<T>(int len, Func<T> func)
        {
            var arr = new T[len];
            for (int i = 0; i < arr.Length; i++)
                arr[i] = func();
            return arr;
        }
        public static T[] Init<T>(int len, Func<int,T> func)
        {
            var arr = new T[len];
            for (int i = 0; i < arr.Length; i++)
                arr[i] = func(i);
            return arr;
        }
        public static T[] ESlice<T>(this T[] self, int beginIdx)
        {
            return ESlice(self, beginIdx, self.Length);
        }
        public static T[] ESlice<T>(this T[] self, int beginIdx, int endIdx)
        {
            // Negative indexes count from the end: on a 5-element array, ESlice(1, -1) copies
            // indexes 1 to 3 and ESlice(-2) copies the last two. An end before the begin gives a
            // negative length, and allocating the array then throws OverflowException.
            int begin = NormalizeIndex(self, beginIdx);
            int end = NormalizeIndex(self, endIdx);
            var arr = new T[end - begin];

            Array.Copy(self, begin, arr, 0, arr.Length);
            return arr;
        }

        static int NormalizeIndex<T>(T[] arr, int idx)
        {
            if (idx >= 0) return idx;
            return arr.Length + idx;
        }

        public static void EForEach<T>(this T[] self, Action<T> func)
        {
            for (int i = 0; i < self.Length; i++)
                func(self[i]);
        }

        /// <summary>
        /// Only element references are copied, so reference-type elements are shared with the
        /// source.
        /// </summary>
        public static T[] Clone<T>(T[] arr)
        {
            var ret = new T[arr.Length];
            Array.Copy(arr, ret, arr.Length);
            return ret;
        }

        public static void InsertionSort<T>(T[] arr, Comparison<T> func)
        {
            for (int i = 1; i < arr.Length; i++)
            {
                var key = arr[i];
                int j = i;
                // The strict less-than keeps equal elements in their original order, so the sort
                // is stable.
                while(j > 0 && func(key , arr[j-1]) < 0)
                {
                    arr[j] = arr[j - 1];
                    j--;
                }
                arr[j] = key;
            }
        }

        public static void Shuffle<T>(T[] arr)
        {
            Shuffle(arr, 0, arr.Length);
        }

        /// <summary>
        /// Fisher-Yates: swaps each position from the end of the range down with a random slot in
        /// [start, i].
        /// </summary>
        public static void Shuffle<T>(T[] arr , int start , int len)
        {
            // With start 2 and len 3, i runs 4 then 3, swapping with a random slot in 2..4 and
            // then in 2..3; a range of length 0 or 1 is left unchanged.
            for (int i = start + len - 1; i > start; i--)
            {
                int rdx = MathUtil.Random.Next(i - start + 1) + start;
                T t = arr[i];
                arr[i] = arr[rdx];
                arr[rdx] = t;
            }
        }

    }
}
