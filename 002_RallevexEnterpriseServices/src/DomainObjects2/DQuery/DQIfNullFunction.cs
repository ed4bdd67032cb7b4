/*
 * Models an IFNULL over two domain query expressions, building SqlExpression.IfNull from both
 * built operands and reporting the coerced type of the pair.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQIfNullFunction : BinOPExpressionBase, IDQExpression  
	{
        public DQIfNullFunction(IDQExpression x, IDQExpression y)
            : base(x, y)
		{
		}


        #region IQueryExpression 成员

        public ISqlDom Build(JoinManager joinMan)
        {
            return SqlExpression.IfNull(
                mLeft.Build(joinMan),
                mRight.Build(joinMan));
        }

        #region ICloneable

        /// <summary>
		/// 克隆
		/// </summary>
		/// <returns></returns>
		public object Clone()
		{
            // Both operands are cloned, so the copy shares no sub-expression with this instance.
            return new DQIfNullFunction(
                (IDQExpression)mLeft.Clone(),
                (IDQExpression)mRight.Clone());
		}
        #endregion

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitIfNull(this);
        }
        #endregion 

        #region IExpression

        public Type ExpressionType
        {
            get
            {
                // The result type is the coercion of both operand types, since either operand may
                // be returned.
                return DmoHelper.Coercion(new IDQExpression[] { Left, Right });
            }
        }

        #endregion
    }
}
