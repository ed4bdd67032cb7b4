/*
 * Contract shared by the query-expression nodes: ResolveJoin prepares joins and metadata, Build
 * then renders the node to a SQL DOM, and Clone copies it.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    public interface IDQExpression : IDQueryDom, ICloneable
    {
        void ResolveJoin(JoinManager joinMan);

        ISqlDom Build(JoinManager joinMan);

        /// <summary>
        /// 确定表达式的类型
        /// 对于Value表达式，可能为null
        /// </summary>
        Type ExpressionType { get; }
    }

}
