/*
 * Anything bound to a data-form field through a settable DFField.
 */
namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFSensitive {
        IDFField DFField { get; set; }
    }
}
