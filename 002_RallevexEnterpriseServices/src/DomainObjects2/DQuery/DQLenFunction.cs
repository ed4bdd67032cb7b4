/*
 * String length of one inner expression held by CompoundExpressionBase. Build wraps the inner SQL
 * in SqlExpression.Len, Clone copies the inner expression, and the result type is always int.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQLenFunction : CompoundExpressionBase, IDQExpression
    {
        public DQLenFunction(IDQExpression expr)
            : base(expr)
        {
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return SqlExpression.Len(Inner.Build(joinMan));
        }

        public object Clone()
        {
            return new DQLenFunction((IDQExpression)Inner.Clone());
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitLenFunction(this);
        }

        public Type ExpressionType
        {
            get
            {
                return typeof(int);
            }
        }
    }
}
