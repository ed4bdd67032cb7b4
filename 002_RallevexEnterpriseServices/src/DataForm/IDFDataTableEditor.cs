/*
 * Loads paged table data and deletes rows, with CanDelete checked per row.
 */
namespace Rallevex.EnterpriseServices.DataForm {
    public interface IDFDataTableEditor {
        PagedDFDataTable Load(LoadArguments args);
        bool CanDelete(DFDataRow row);
        void Delete(DFDataRow row);
    }
}
