/*
 * The way a key gets its value; assigned is zero, so it is the default.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2 {
    public enum KeyGenType {
        assigned,
        identity,
        entityKey
    }
}
