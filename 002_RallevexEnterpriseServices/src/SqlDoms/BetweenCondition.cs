/*
 * Renders a SQL range test of the form expression [NOT] BETWEEN low AND high; the NOT choice and
 * the tested expression come from NotableCondition.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    [Serializable]
    internal sealed class BetweenCondition : NotableCondition
    {
        private readonly ISqlDom mLow;
        private readonly ISqlDom mHigh;

        public BetweenCondition(ISqlDom expression, ISqlDom low, ISqlDom high) : this(expression, low, high, false)
        {
        }

        public BetweenCondition(ISqlDom expresssion, ISqlDom low, ISqlDom high, bool not) : base(not, expresssion)
        {
            mLow = low;
            mHigh = high;
        }

        public ISqlDom Low
        {
            get { return mLow; }
        }

        public ISqlDom High
        {
            get { return mHigh; }
        }

        public override BuildStates Build(BuildContext context)
        {
            // Each operand is built in place with no extra wrapping: operands rendering as Age, 1
            // and 10 yield Age BETWEEN 1 AND 10, or Age NOT BETWEEN 1 AND 10 when Not is set.
            Expression.Build(context);
            if (Not)
                context.Append(" NOT BETWEEN ");
            else
                context.Append(" BETWEEN ");
            Low.Build(context);
            context.Append(" AND ");
            High.Build(context);
            return BuildStates.None;
        }
    }
}
