/*
 * Named collection of table definitions whose two-name indexer finds the table, then its column,
 * returning null for an unknown table.
 */
namespace Rallevex.EnterpriseServices.DataDictionary
{
    public class TableDefCollection : NamePairCollection<TableDef>
    {
        public ColumnDef this[string tableName, string columnName]
        {
            get
            {
                TableDef td = this[tableName];
                if (td != null)
                    return td.Columns[columnName];
                return null;
            }
        }
    }
}
