/*
 * Writes ORDER BY and its comma-joined items, or nothing at all when the item list is empty.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// ORDER BY clause; with no items it writes nothing.
    /// </summary>
    [Serializable]
    public class OrderByDom : ISqlDom
    {
        private readonly OrderByItemCollection mItems = new OrderByItemCollection();

        public OrderByItemCollection Items
        {
            get { return mItems; }
        }

        public BuildStates Build(BuildContext context)
        {
            // NoContent tells the caller that nothing was written, so a bare ORDER BY keyword
            // never appears.
            if (mItems.Count == 0) return BuildStates.NoContent;

            context.Append("ORDER BY ");
            mItems.Build(context);
            return BuildStates.None;
        }
    }
}
