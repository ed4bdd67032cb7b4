/*
 * Any query node that accepts an IDQueryDomVisitor.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery {
    public interface IDQueryDom {
        void Accept(IDQueryDomVisitor visitor);
    }
}
