/*
 * Holds the ORDER BY terms of a query in order. BuildJoin lets each term's expression resolve its
 * joins, and Build then writes the terms into an OrderByDom, each with its descending flag.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// The ORDER BY part of a query.
    /// </summary>
    [Serializable]
    public sealed class DQOrderBy : IDQueryDom, ICloneable
    {
        private readonly CloneableCollection<IDQOrderByExpression> mExpressions;

        public DQOrderBy()
            : this(new CloneableCollection<IDQOrderByExpression>())
        {
        }

        private DQOrderBy(CloneableCollection<IDQOrderByExpression> expressions)
        {
            mExpressions = expressions;
        }

        public IList<IDQOrderByExpression> Expressions
        {
            get { return mExpressions; }
        }

        public object Clone()
        {
            // The copy is made through the private constructor from the collection's Clone, not
            // from this collection.
            return new DQOrderBy(mExpressions.Clone());
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitOrderBy(this);
        }

        /// <summary>
        /// Call this before Build with the same JoinManager, so that every term's expression
        /// resolves its joins first.
        /// </summary>
        internal void BuildJoin(JoinManager joinMan)
        {
            foreach (IDQOrderByExpression expr in mExpressions)
                expr.Expression.ResolveJoin(joinMan);
        }

        internal void Build(JoinManager joinMan, OrderByDom orderBy)
        {
            foreach (IDQOrderByExpression expr in mExpressions)
                orderBy.Items.Add(expr.Expression.Build(joinMan), expr.Desc);
        }
    }
}
