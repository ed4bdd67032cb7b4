/*
 * Two-way choice between a TopMost and an Inner wrap class, where TopMost is zero and so the
 * default.
 */
namespace Rallevex.EnterpriseServices.BusinessInterfaces {
    public enum BCWrapClassType {
        TopMost,
        Inner,
    }

}
