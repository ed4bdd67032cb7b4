/*
 * Embeds a complete DQueryDom as a subquery expression. ResolveJoin hands the outer JoinManager to
 * the query through OuterJoinMan. Build renders the query with undefined provider and DBMS types
 * and does not use its own joinMan argument. Clone copies the whole query.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class SubQueryExpression : IDQExpression
    {
        private readonly DQueryDom mQuery;

        public SubQueryExpression(DQueryDom query)
        {
            // A null query is rejected at construction, so Query is never null.
            PCheck.IsNotNullA(query, "query");
            mQuery = query;
        }

        public DQueryDom Query
        {
            get
            {
                return mQuery;
            }
        }

        public void ResolveJoin(JoinManager joinMan)
        {
            Query.OuterJoinMan = joinMan;
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            return Query.Build(DbProviderType.Undefined, DbmsType.Undefined);
        }

        public object Clone()
        {
            return new SubQueryExpression((DQueryDom)Query.Clone());
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitSubQuery(this);
        }

        public Type ExpressionType
        {
            get
            {
                // Only a single-column query has a type, namely that column's ExpressionType; a
                // two-column query, for example, reports null.
                return Query.Columns.Count == 1 ? Query.Columns[0].Expression.ExpressionType : null;
            }
        }
    }
}
