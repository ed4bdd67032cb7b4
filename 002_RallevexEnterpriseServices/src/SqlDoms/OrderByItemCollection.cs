using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// The items of ORDER BY, joined by commas.
    /// </summary>
    [Serializable]
    public class OrderByItemCollection : SqlDomCollection<OrderByItem>
    {
        public OrderByItemCollection() : base(", ")
        {
        }

        public void Add(ISqlDom expression, bool desc)
        {
            Add(new OrderByItem(expression, desc));
        }
    }
}
