/*
 * Three-way transaction choice; Required is zero, so it is the default.
 */
namespace Rallevex.EnterpriseServices.BusinessInterfaces {
    public enum TransactionOption {
        Required,
        Supported,
        Disabled
    }
}
