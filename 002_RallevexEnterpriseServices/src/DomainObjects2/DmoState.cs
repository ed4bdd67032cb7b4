/*
 * The lifecycle state of a domain object; Loaded is zero, so it is the default.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2 {
    public enum DmoState {
        Loaded,
        New,
        Modified,
        Deleted
    }
}
