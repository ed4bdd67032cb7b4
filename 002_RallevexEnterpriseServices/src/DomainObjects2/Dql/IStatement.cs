/*
 * A parsed DQL statement that builds a DQueryDom from a DqlContext.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql {
    public interface IStatement {
        DQueryDom Build(DqlContext context);
    }
}
