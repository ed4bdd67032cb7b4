/*
 * Writes NOT followed by its condition, and puts the condition in parentheses only when the shared
 * priority rules in SqlDomUtil ask for it.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// NOT condition
    /// </summary>
    [Serializable]
    internal sealed class NotCondition : WithPriority
    {
        /// <summary>
        /// This is higher than the comparison priority of 30, so an equality a = b comes out as NOT
        /// a = b without parentheses.
        /// </summary>
        private const int NotPriority = 40;
        private readonly ISqlDom mCondition;

        public NotCondition(ISqlDom condition)
        {
            mCondition = condition;
        }

        public BuildStates Build(BuildContext context)
        {
            context.Append("NOT ");
            SqlDomUtil.BuildInnerSqlDom(context, mCondition, NotPriority);
            return BuildStates.None;
        }

        int WithPriority.Priority
        {
            get { return NotPriority; }
        }
    }
}
