/*
 * Renders a SQL CASE expression from a flat array whose pairs are WHEN/THEN branches and whose odd
 * trailing element is the ELSE result; an optional case operand produces the simple CASE form.
 */
using System;
using System.Linq;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    [Serializable]
    internal sealed class CaseExpression : ISqlDom
    {
        private readonly ISqlDom mCaseExpr;
        private readonly ISqlDom[] mExpressions;

        public CaseExpression(ISqlDom[] expressions) : this(null, expressions)
        {
        }

        public CaseExpression(ISqlDom caseExpr, ISqlDom[] expressions)
        {
            mCaseExpr = caseExpr;
            mExpressions = expressions;
        }

        public BuildStates Build(BuildContext context)
        {
            // An empty array emits nothing and reports NoContent; a single element is emitted on
            // its own without CASE, and any case operand is then ignored.
            if (mExpressions.Length == 0)
                return BuildStates.NoContent;
            else if (mExpressions.Length == 1)
                return mExpressions[0].Build(context);
            context.Append("CASE");
            if (mCaseExpr != null)
            {
                context.Append(" ");
                SqlDomUtil.BuildInnerSqlDom(context, mCaseExpr);
            }
            // Example: five elements give WHEN [0] THEN [1] WHEN [2] THEN [3] ELSE [4], because 5
            // / 2 yields two pairs and 5 % 2 leaves the last element for ELSE.
            for (int i = 0; i < mExpressions.Length / 2; i++)
            {
                context.Append(" WHEN ");
                SqlDomUtil.BuildInnerSqlDom(context, mExpressions[i * 2]);
                context.Append(" THEN ");
                SqlDomUtil.BuildInnerSqlDom(context, mExpressions[i * 2 + 1]);
            }
            if (mExpressions.Length % 2 != 0)
            {
                context.Append(" ELSE ");
                SqlDomUtil.BuildInnerSqlDom(context, mExpressions[mExpressions.Length - 1]);
            }
            context.Append(" END");
            return BuildStates.None;
        }
    }
}
