/*
 * Prepare takes the query and the session; FilterValue then maps one value to another.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    interface IFilterDQExpression {
        void Prepare(DQueryDom dquery, IDmoSessionService session);
        object FilterValue(object val);
    }
}
