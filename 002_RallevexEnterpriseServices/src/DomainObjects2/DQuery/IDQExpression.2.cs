/*
 * A cloneable, visitable query expression. ResolveJoin and Build both use a JoinManager, and Build
 * yields an ISqlDom. The contracts live in IDQExpressionContract.
 */
using System;
using System.Diagnostics.Contracts;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    [ContractClass(typeof(IDQExpressionContract))]
    public interface IDQExpression : ICloneable, IDQueryDom {
        void ResolveJoin(JoinManager joinMan);
        ISqlDom Build(JoinManager joinMan);
        Type ExpressionType { get; }
    }
}
