/*
 * Writes one ORDER BY entry: the expression, then DESC when the order is descending. Ascending
 * order appends nothing.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// expression [DESC]
    /// </summary>
    [Serializable]
    public sealed class OrderByItem : ISqlDom
    {
        private readonly ISqlDom mExpression;
        private readonly bool mDesc;

        public OrderByItem(ISqlDom expression, bool desc)
        {
            mExpression = expression;
            mDesc = desc;
        }

        public BuildStates Build(BuildContext context)
        {
            BuildStates states = SqlDomUtil.BuildInnerSqlDom(context, mExpression);
            // When the expression writes nothing, this returns its NoContent state, so DESC is
            // never appended on its own.
            if (SqlDomUtil.NoContent(states)) return states;
            if (mDesc) context.Append(" DESC");
            return BuildStates.None;
        }
    }
}
