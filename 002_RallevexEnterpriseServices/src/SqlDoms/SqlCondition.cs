/*
 * Static shortcuts that build equality, AND-group and NOT condition doms from doms the caller
 * already has.
 */
namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// Factory of SqlDom conditions.
    /// </summary>
    public static class SqlCondition
    {
        public static ISqlDom EQ(ISqlDom left, ISqlDom right)
        {
            return new SqlBinaryOperatorExpression(left, SqlBinaryOperatorType.Equal, right);
        }

        public static ISqlDom And(params ISqlDom[] conditions)
        {
            SqlConditionGroup group = new SqlConditionGroup { Operator = SqlConditionGroupOperator.And };
            // Conditions keep the order they are given in. A call with no conditions yields an
            // empty group, which writes nothing.
            group.AddRange(conditions);
            return group;
        }

        public static ISqlDom Not(ISqlDom condition)
        {
            return new NotCondition(condition);
        }
    }
}
