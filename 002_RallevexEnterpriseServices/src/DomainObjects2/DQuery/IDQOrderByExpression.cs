/*
 * One ORDER BY item: an expression plus a descending flag.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    public interface IDQOrderByExpression : ICloneable, IDQueryDom {
        Boolean Desc { get; }
        IDQExpression Expression { get; }
    }
}
