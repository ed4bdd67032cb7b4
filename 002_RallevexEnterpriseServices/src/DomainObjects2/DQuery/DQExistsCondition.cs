/*
 * EXISTS condition in the domain query model. The constructor asserts that it wraps a
 * SubQueryExpression. Join resolution is passed on to the sub query, and visitors are sent to
 * VisitExists.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// Serializing this object also serializes the sub query, so the sub query's type must be
    /// serializable too.
    /// </summary>
    [Serializable]
    public sealed class DQExistsCondition: IDQExpression, ICloneable, IDQueryDom
    {
        private readonly IDQExpression mSubQuery;

        public DQExistsCondition(IDQExpression subQuery)
        {
            PCheck.Assert(subQuery is SubQueryExpression, "DQExists() only accept sub query");
            mSubQuery = subQuery;
        }

        public IDQExpression SubQuery
        {
            get { return mSubQuery; }
        }

        public void ResolveJoin(JoinManager joinMan)
        {
            mSubQuery.ResolveJoin(joinMan);
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            throw new NotImplementedException();
        }

        public Type ExpressionType
        {
            get { throw new NotImplementedException(); }
        }

        public object Clone()
        {
            // The clone shares the same sub query instance rather than copying it.
            return new DQExistsCondition(mSubQuery);
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitExists(this);
        }
    }
}
