/*
 * Cache control per domain-object class: exclude one class, invalidate one class, or invalidate
 * all.
 */
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2.Caching {
    public interface IDmoCache {
        void AddNotCacheable(ITypeDesc dmoClass);
        void Invalid(ITypeDesc dmoClass);
        void InvalidAll();
    }
}
