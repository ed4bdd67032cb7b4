/*
 * Pairs one non-null expression with a descending flag. Clone copies the expression through its
 * own Clone and keeps the flag, and visitors see the term through VisitOrderByExpression.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// One ORDER BY term: an expression and its direction.
    /// </summary>
    [Serializable]
    internal sealed class DQOrderByExpressionImpl : IDQOrderByExpression
    {
        private readonly IDQExpression mExpression;
        private readonly bool mDesc;

        public DQOrderByExpressionImpl(IDQExpression expr, bool desc)
        {
            // A null expression is refused here, so DQOrderBy can read Expression on every term
            // without a check.
            PCheck.IsNotNullA(expr, "expr");
            mExpression = expr;
            mDesc = desc;
        }

        public bool Desc
        {
            get { return mDesc; }
        }

        public IDQExpression Expression
        {
            get { return mExpression; }
        }

        public object Clone()
        {
            return new DQOrderByExpressionImpl((IDQExpression)mExpression.Clone(), mDesc);
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitOrderByExpression(this);
        }
    }
}
