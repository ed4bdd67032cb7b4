/*
 * Wraps one inner expression in a NULL-if-zero function. Build passes the inner SQL to
 * SqlExpression.NullIfZero, and Clone copies the inner expression.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQNullIfZeroFunction : CompoundExpressionBase, IDQExpression
    {
        public DQNullIfZeroFunction(IDQExpression expr)
            : base(expr)
        {
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return SqlExpression.NullIfZero(Inner.Build(joinMan));
        }

        public object Clone()
        {
            return new DQNullIfZeroFunction((IDQExpression)Inner.Clone());
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitNullIfZero(this);
        }

        public Type ExpressionType
        {
            get
            {
                // The result can be NULL, so the inner type is passed through MakeNullableType
                // rather than reported as is.
                return ReflectionUtil.MakeNullableType(Inner.ExpressionType);
            }
        }
    }
}
