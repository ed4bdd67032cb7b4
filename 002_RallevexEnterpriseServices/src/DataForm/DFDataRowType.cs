/*
 * Marks a data-form row as Normal, which is zero and the default, or Sum.
 */
namespace Rallevex.EnterpriseServices.DataForm {
    public enum DFDataRowType {
        Normal,
        Sum
    }
}
