/*
 * Writes a query in parentheses so it can serve as a FROM source, followed by a space and the
 * alias when one is given.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// A sub query of FROM, with an optional alias: (query) [alias]
    /// </summary>
    [Serializable]
    public sealed class SubQueryTableSource : ISqlDom
    {
        private readonly ISqlDom mQuery;
        private readonly string mAlias;

        public SubQueryTableSource(ISqlDom query) : this(query, null)
        {
        }

        public SubQueryTableSource(ISqlDom query, string alias)
        {
            mQuery = query;
            mAlias = alias;
        }

        public BuildStates Build(BuildContext context)
        {
            // The parentheses are written here directly, not through BuildInnerSqlDom, so the
            // query's returned state is not used. A SELECT's Group state adds no second pair.
            context.Append("(");
            mQuery.Build(context);
            context.Append(")");
            if (!string.IsNullOrEmpty(mAlias))
            {
                context.Append(" ");
                context.AppendDBObject(mAlias);
            }
            return BuildStates.None;
        }
    }
}
