/*
 * Joins its conditions with AND or OR, and picks the joining word at build time rather than when
 * Operator is set.
 */
using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Conditions joined by AND or OR; an empty group writes nothing.
    /// </summary>
    [Serializable]
    public class SqlConditionGroup : SqlDomCollection<ISqlDom>
    {
        private SqlConditionGroupOperator mOperator = SqlConditionGroupOperator.And;

        public SqlConditionGroup() : base(" AND ", 50)
        {
        }

        public SqlConditionGroupOperator Operator
        {
            get { return mOperator; }
            set { mOperator = value; }
        }

        public override BuildStates Build(BuildContext context)
        {
            // The separator is reset on every build, so a change to Operator after construction
            // still takes effect. Or gives " OR " and any other value gives " AND ".
            mSeperator = mOperator == SqlConditionGroupOperator.Or ? " OR " : " AND ";
            return base.Build(context);
        }
    }
}
