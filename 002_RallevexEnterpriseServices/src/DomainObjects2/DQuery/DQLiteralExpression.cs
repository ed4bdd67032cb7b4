/*
 * Fixed SQL text emitted verbatim through SqlExpression.Snippet, with an optional declared result
 * type. It references no fields, so ResolveJoin does nothing. With only readonly fields, Clone
 * returns the same instance.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQLiteralExpression : IDQExpression
    {
        private readonly string mLiteral;
        private readonly Type mExpressionType;

        /// <summary>
        /// A null expressionType means the type is unknown, as with DQExpression.NULL.
        /// </summary>
        public DQLiteralExpression(string literal, Type expressionType)
        {
            mLiteral = literal;
            mExpressionType = expressionType;
        }

        public void ResolveJoin(JoinManager joinMan)
        {
            // NOP
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return SqlExpression.Snippet(Literal);
        }

        public string Literal
        {
            get
            {
                return mLiteral;
            }
        }

        public object Clone()
        {
            return this;
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitLiteral(this);
        }

        public Type ExpressionType
        {
            get
            {
                return mExpressionType;
            }
        }
    }
}
