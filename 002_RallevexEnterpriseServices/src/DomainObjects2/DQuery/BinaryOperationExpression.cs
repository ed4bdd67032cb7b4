/*
 * Combines two DQuery expressions with an SQL binary operator. Build turns both operands into SQL
 * DOM with the same JoinManager and wraps them in an SqlBinaryOperatorExpression. Clone copies the
 * operands and keeps the operator, and ExpressionType derives the result type from the operator.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// Arithmetic, string concatenation, bit operation or comparison of two expressions.
    /// </summary>
    [Serializable]
    public sealed class BinaryOperationExpression : BinOPExpressionBase, IDQExpression
    {
        private readonly SqlBinaryOperatorType mOperator;

        public BinaryOperationExpression(IDQExpression left, SqlBinaryOperatorType @operator, IDQExpression right)
            : base(left, right)
        {
            mOperator = @operator;
        }

        public SqlBinaryOperatorType Operator
        {
            get { return mOperator; }
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            // Left is built before right, and both use one JoinManager, so they share any join
            // state either side records.
            return new SqlBinaryOperatorExpression(mLeft.Build(joinMan), mOperator, mRight.Build(joinMan));
        }

        public object Clone()
        {
            // Each operand's own Clone is called, so the copy shares no operand objects, except
            // where an operand's Clone returns itself, as DQParameterExpression's does.
            return new BinaryOperationExpression((IDQExpression)mLeft.Clone(), mOperator, (IDQExpression)mRight.Clone());
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitBinaryOperation(this);
        }

        /// <summary>
        /// bool for comparisons, string for concatenation, else the coercion of both operands.
        /// </summary>
        public Type ExpressionType
        {
            get
            {
                switch (mOperator)
                {
                    case SqlBinaryOperatorType.Equal:
                    case SqlBinaryOperatorType.InEqual:
                    case SqlBinaryOperatorType.GreaterThan:
                    case SqlBinaryOperatorType.GreaterThanOrEqual:
                    case SqlBinaryOperatorType.LessThan:
                    case SqlBinaryOperatorType.LessThanOrEqual:
                        return typeof(bool);
                    case SqlBinaryOperatorType.StringConcat:
                        return typeof(string);
                    default:
                        // Every other operator, arithmetic or bit, takes its type from
                        // DmoHelper.Coercion over both operands, Left first.
                        return DmoHelper.Coercion(new IDQExpression[] { Left, Right });
                }
            }
        }
    }
}
