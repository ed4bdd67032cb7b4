/*
 * Raw SQL fragment emitted unchanged through SqlExpression.Snippet, with an optional result type.
 * ResolveJoin is empty because no fields are referenced, and Clone returns the same instance
 * because all fields are readonly. Its Build output matches DQLiteralExpression; the two differ
 * only in class and in the visitor method that receives them.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQSnippetExpression : IDQExpression
    {
        private readonly string mSnippet;
        private readonly Type mExpressionType;

        public DQSnippetExpression(string snipet, Type expressionType)
        {
            mSnippet = snipet;
            mExpressionType = expressionType;
        }

        public void ResolveJoin(JoinManager joinMan)
        {
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return SqlExpression.Snippet(Snippet);
        }

        public object Clone()
        {
            return this;
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitSnippet(this);
        }

        public Type ExpressionType
        {
            get
            {
                return mExpressionType;
            }
        }

        public string Snippet
        {
            get
            {
                return mSnippet;
            }
        }
    }
}
