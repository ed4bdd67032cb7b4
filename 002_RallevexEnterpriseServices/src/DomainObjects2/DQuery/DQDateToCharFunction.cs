/*
 * Converts a date expression to text using a DateFormat. ResolveJoin and Build both delegate to
 * the inner expression, and Build wraps the inner SQL in SqlExpression.DateToChar. Clone copies
 * the inner expression but passes the same format value, and the result type is string.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQDateToCharFunction : IDQExpression
    {
        private readonly DateFormat mFormat;
        private readonly IDQExpression mExpr;

        public DQDateToCharFunction(DateFormat format, IDQExpression expr)
        {
            mFormat = format;
            mExpr = expr;
        }

        public DateFormat Format
        {
            get
            {
                return mFormat;
            }
        }

        public IDQExpression Expr
        {
            get
            {
                return mExpr;
            }
        }

        /// <summary>
        /// This must run before Build, because an inner field reference only gets its SQL creator
        /// during ResolveJoin.
        /// </summary>
        public void ResolveJoin(JoinManager joinMan)
        {
            mExpr.ResolveJoin(joinMan);
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return SqlExpression.DateToChar(mFormat, mExpr.Build(joinMan));
        }

        public object Clone()
        {
            return new DQDateToCharFunction(mFormat, (IDQExpression)mExpr.Clone());
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitDateToChar(this);
        }

        public Type ExpressionType
        {
            get
            {
                return typeof(string);
            }
        }
    }
}
