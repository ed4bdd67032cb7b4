/*
 * A [NOT] IN list condition: the tested expression comes from NotableCondition, and the candidate
 * values are added to List before building.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    [Serializable]
    internal sealed class InListCondition : NotableCondition
    {
        public InListCondition(ISqlDom expression) : this(expression, false)
        {
        }

        private readonly SqlExpressionCollection mList = new SqlExpressionCollection(", ");

        public InListCondition(ISqlDom expression, bool not) : base(not, expression)
        {
        }

        public SqlExpressionCollection List
        {
            get { return mList; }
        }

        public override BuildStates Build(BuildContext context)
        {
            // Rendering is delegated to SqlDomUtil.BuildIn with this condition and its list, and
            // Build always reports None.
            SqlDomUtil.BuildIn(context, this, List);
            return BuildStates.None;
        }
    }
}
