using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    [Serializable]
    internal sealed class InSubQueryCondition : NotableCondition
    {
        private readonly ISqlDom mSubQuery;

        public InSubQueryCondition(ISqlDom expression, ISqlDom subQuery, bool not) : base(not, expression)
        {
            mSubQuery = subQuery;
        }

        /// <summary>
        /// This emits "expr IN (subquery)", or "expr NOT IN (subquery)".
        /// </summary>
        public override BuildStates Build(BuildContext context)
        {
            SqlDomUtil.BuildIn(context, this, mSubQuery);
            return BuildStates.None;
        }
    }
}
