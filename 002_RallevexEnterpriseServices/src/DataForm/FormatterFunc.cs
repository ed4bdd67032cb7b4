/*
 * A delegate that turns any value into a display string; it has the same shape as Func<object,
 * string>.
 */
namespace Rallevex.EnterpriseServices.DataForm {
    public delegate string FormatterFunc(object val);
}
