/*
 * Exposes a read-only IDmoSession property, declared by its full namespace-qualified name.
 */
namespace Rallevex.EnterpriseServices.BusinessInterfaces {
    /// <summary>
    /// 访问 Session 
    /// </summary>
    public interface IDmoContext {
        Rallevex.EnterpriseServices.DomainObjects2.IDmoSession Session { get; }
    }
}
