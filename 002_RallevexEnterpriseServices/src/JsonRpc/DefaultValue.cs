/*
 * Holds a single object whose only meaning is its identity, compared by reference against other
 * values.
 */
namespace Rallevex.EnterpriseServices.JsonRpc {
    static class DefaultValue {
        public static readonly object Empty = new object();
    }
}
