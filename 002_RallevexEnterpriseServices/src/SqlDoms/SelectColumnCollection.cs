using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// The column list of a SELECT.
    /// </summary>
    [Serializable]
    public class SelectColumnCollection : SqlDomCollection<ISqlDom>
    {
        public SelectColumnCollection() : base(", ")
        {
        }

        /// <summary>
        /// Adds "expression AS [alias]"; a null or empty alias adds the bare expression.
        /// </summary>
        public void AddExpression(ISqlDom expression, string alias)
        {
            Add(new SelectColumn(expression, alias));
        }

        public override BuildStates Build(BuildContext context)
        {
            BuildStates states = base.Build(context);
            // Several columns are one list, not a group that needs parentheses.
            if (states == BuildStates.Group) return BuildStates.None;
            return states;
        }

        [Serializable]
        private sealed class SelectColumn : ISqlDom
        {
            private readonly ISqlDom mExpression;
            private readonly string mAlias;

            public SelectColumn(ISqlDom expression, string alias)
            {
                mExpression = expression;
                mAlias = alias;
            }

            public BuildStates Build(BuildContext context)
            {
                BuildStates states = SqlDomUtil.BuildInnerSqlDom(context, mExpression);
                if (SqlDomUtil.NoContent(states)) return states;
                if (!string.IsNullOrEmpty(mAlias))
                {
                    context.Append(" AS ");
                    context.AppendDBObject(mAlias);
                }
                return BuildStates.None;
            }
        }
    }
}
