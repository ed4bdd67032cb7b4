/*
 * Compares collections as sets with a pluggable equality function, using linear scans, so a subset
 * check costs up to the subset count times the superset count comparisons.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class SetUtil
	{
		public static bool IsSubsetof<T>(ICollection<T> subset, ICollection<T> superset)
		{
			return SetUtil.IsSubsetof<T>(subset, superset, EqualityComparer<T>.Default.Equals);
		}

		public static bool IsSubsetof<T>(ICollection<T> subset, ICollection<T> superset, Func<T, T, bool> func)
		{
			return subset.All((T x) => SetUtil.Contains<T>(x, superset, func));
		}

		private static bool Contains<T>(T item, ICollection<T> list, Func<T, T, bool> func)
		{
			return list.Any(delegate(T x)
			{
				return func.Invoke(item, x);
			});
		}

		public static bool AreEquivalent<T>(ICollection<T> x, ICollection<T> y)
		{
			return SetUtil.AreEquivalent<T>(x, y, EqualityComparer<T>.Default.Equals);
		}

		public static bool AreEquivalent<T>(ICollection<T> x, ICollection<T> y, Func<T, T, bool> func)
		{
			// Equal counts plus mutual subsets is not multiset equality: {1,1,2} and {1,2,2} both
			// hold three items, each contained in the other, so they count as equivalent.
			return x.Count == y.Count && SetUtil.IsSubsetof<T>(x, y, func) && SetUtil.IsSubsetof<T>(y, x, func);
		}
	}
}
