/*
 * A parsed DQL expression that builds its IDQExpression from a DqlContext.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql {
    interface IExpression {
        IDQExpression Build(DqlContext context);
    }
}
