/*
 * Keyed collection whose key for each item comes from a delegate given at construction; the
 * comparer and dictionary creation threshold pass straight to the base.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	public sealed class SolidKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>
	{
		public SolidKeyedCollection(Func<TItem, TKey> getKey, IEqualityComparer<TKey> comparer = null, int dictionaryCreationThreshold = 0) : base(comparer, dictionaryCreationThreshold)
		{
			this.mGetKey = getKey;
		}

		protected override TKey GetKeyForItem(TItem item)
		{
			return this.mGetKey(item);
		}

		private readonly Func<TItem, TKey> mGetKey;
	}
}
