/*
 * Overrides the four Collection<T> hooks that Add, Insert, the indexer setter, Remove and Clear
 * pass through, so each calls checkFrozen before changing anything.
 */
namespace Rallevex.Utils.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;

	/// <summary>
	/// A collection that refuses changes once Freeze has been called.
	/// </summary>
	public sealed class FreezableCollection<T> : Collection<T>
	{
		private bool mFrozen;

		public void Freeze()
		{
			// Nothing resets the flag, so once it is set the collection stays frozen for its
			// lifetime; reads still work.
			this.mFrozen = true;
		}

		private void checkFrozen()
		{
			if (this.mFrozen)
			{
				throw new InvalidOperationException("[FreezableCollection] collection is frozen");
			}
		}

		protected override void InsertItem(int index, T item)
		{
			this.checkFrozen();
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, T item)
		{
			this.checkFrozen();
			base.SetItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			this.checkFrozen();
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			this.checkFrozen();
			base.ClearItems();
		}
	}
}
