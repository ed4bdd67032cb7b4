/*
 * Builds a DATEDIFF call by delegating to an inner FunctionDom whose arguments are the date part
 * as a raw snippet, then start, then end, as in DATEDIFF(day, start, end).
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// DateDiff函数
    /// </summary>
    /// <remarks>
    /// Eg: DateDiff(day, '2001/8/1', '2001/9/1')
    /// </remarks>
    [Serializable]
    internal sealed class DateDiffFunction : ISqlDom
    {
        public DateDiffFunction(ISqlDom start, ISqlDom end, string datePart)
        {
            mInner = new FunctionDom { Name = "DATEDIFF" };

            // The date part is written verbatim, without quoting or a parameter.
            mInner.Arguments.Add(SqlExpression.Snippet(datePart));
            mInner.Arguments.Add(start);
            mInner.Arguments.Add(end);
        }

        #region ISqlDom Members
        public BuildStates Build(BuildContext context)
        {
            return mInner.Build(context);
        }
        #endregion

        private readonly FunctionDom mInner;

    }
}
