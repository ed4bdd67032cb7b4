/*
 * Substring of the inner expression held by CompoundExpressionBase, with separate start and length
 * expressions. Build renders inner, start and length in that order into SqlExpression.SubStr.
 * Clone copies all three.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQSubStrFunction : CompoundExpressionBase, IDQExpression
    {
        private readonly IDQExpression mStart;
        private readonly IDQExpression mLen;

        public DQSubStrFunction(IDQExpression expr, IDQExpression start, IDQExpression len)
            : base(expr)
        {
            mStart = start;
            mLen = len;
        }

        public IDQExpression Start
        {
            get
            {
                return mStart;
            }
        }

        public IDQExpression Len
        {
            get
            {
                return mLen;
            }
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return SqlExpression.SubStr(Inner.Build(joinMan), Start.Build(joinMan), Len.Build(joinMan));
        }

        public object Clone()
        {
            return new DQSubStrFunction((IDQExpression)Inner.Clone(), (IDQExpression)Start.Clone(), (IDQExpression)Len.Clone());
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitSubStr(this);
        }

        public Type ExpressionType
        {
            get
            {
                // Reports the source expression's type rather than a fixed string type. If the
                // inner type is null, as for an untyped value, this is null too.
                return Inner.ExpressionType;
            }
        }
    }
}
