using System;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// left operator right; operands that bind more loosely than the operator are put in
    /// parentheses.
    /// </summary>
    [Serializable]
    internal sealed class SqlBinaryOperatorExpression : BinSqlDomBase, WithPriority
    {
        private readonly SqlBinaryOperatorType mOperator;

        public SqlBinaryOperatorExpression(ISqlDom left, SqlBinaryOperatorType op, ISqlDom right) : base(left, right)
        {
            mOperator = op;
        }

        public BuildStates Build(BuildContext context)
        {
            int priority = GetPriority(mOperator);
            SqlDomUtil.BuildInnerSqlDom(context, Left, priority);
            context.Append(" ");
            context.Append(SqlBinaryOperatorToString(mOperator));
            context.Append(" ");
            // The right operand of an equal priority needs parentheses: a - (b - c).
            SqlDomUtil.BuildInnerSqlDom(context, Right, priority - 1);
            return BuildStates.None;
        }

        int WithPriority.Priority
        {
            get { return GetPriority(mOperator); }
        }

        /// <summary>
        /// T-SQL operator precedence: a lower value binds more tightly.
        /// </summary>
        private static int GetPriority(SqlBinaryOperatorType op)
        {
            switch (op)
            {
                case SqlBinaryOperatorType.Multiply:
                case SqlBinaryOperatorType.Divide:
                    return 10;
                case SqlBinaryOperatorType.Add:
                case SqlBinaryOperatorType.Subtract:
                case SqlBinaryOperatorType.StringConcat:
                case SqlBinaryOperatorType.BitAnd:
                case SqlBinaryOperatorType.BitOr:
                case SqlBinaryOperatorType.BitXor:
                    return 20;
                default:
                    return 30;
            }
        }

        public static string SqlBinaryOperatorToString(SqlBinaryOperatorType op)
        {
            return DomainObjects2.DQuery.DQuerySqlVisitor.BinOperatorToSql(op);
        }
    }
}
