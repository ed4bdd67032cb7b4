/*
 * Copies a list of cloneable items. The typed Clone builds a new collection and adds each item's
 * own clone in order, and the ICloneable form returns that same result.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// 克隆集合。
    /// </summary>
    [Serializable]
    internal sealed class CloneableCollection<TItem>
        :
        List<TItem>,
        ICloneable
        where TItem : ICloneable
    {
        /// <summary>
        /// 克隆本实例。
        /// </summary>
        public CloneableCollection<TItem> Clone()
        {
            CloneableCollection<TItem> item = new CloneableCollection<TItem>();

            foreach ( TItem child in this )
			{
				// A null item throws NullReferenceException here, because Clone is called on it.
				item.Add( (TItem) child.Clone() );
			}

			return item;
        }

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
    }
}
