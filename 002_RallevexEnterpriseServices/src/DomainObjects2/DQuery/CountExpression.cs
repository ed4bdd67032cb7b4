/*
 * Represents a COUNT aggregate in the query tree. With no inner expression it builds a bare count;
 * otherwise it counts the inner expression, optionally with DISTINCT. Joins are resolved through
 * the inner expression before Build runs, and the reported result type is always long.
 */
using System;
using System.Linq;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class CountExpression : IDQExpression
    {
        private readonly bool mDistinct;
        private readonly IDQExpression mInnerExpr;

        /// <summary>
        /// The parameterless form leaves the inner expression null. Build then calls the
        /// no-argument SqlExpression.Count, and Distinct has no effect.
        /// </summary>
        public CountExpression()
            : this(null, false)
        { }

        public CountExpression(IDQExpression innerExpr, bool distinct)
        {
            mInnerExpr = innerExpr;
            mDistinct = distinct;
        }

        public bool Distinct {
            get
            {
                return mDistinct;
            }
        }

        public IDQExpression InnerExpr
        {
            get
            {
                return mInnerExpr;
            }
        }

        public void ResolveJoin(JoinManager joinMan)
        {
            // A bare count references no field, so there is nothing to resolve when the inner
            // expression is null.
            if (InnerExpr != null) InnerExpr.ResolveJoin(joinMan);
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            if (mInnerExpr == null)
                return SqlExpression.Count();
            else
                return SqlExpression.Count(mInnerExpr.Build(joinMan), Distinct);
        }

        /// <summary>
        /// Returns this instance rather than a copy, so a clone shares its inner expression with
        /// the original.
        /// </summary>
        public object Clone()
        {
            return this;
        }


        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitCount(this);
        }

        public Type ExpressionType
        {
            get
            {
                return typeof(long);
            }
        }
    }
}
