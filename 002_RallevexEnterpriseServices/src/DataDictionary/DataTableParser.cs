/*
 * Maps an ADO.NET DataTable to a TableDef, keeping the table name and each column's name, caption
 * and .NET type in column order.
 */
using System.Data;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 数据表转换
    /// </summary>
    public static class DataTableParser
    {
        /// <summary>
        /// 转换数据表
        /// </summary>
        /// <param name="table">数据表</param>
        /// <returns>用户自定义表</returns>
        public static TableDef Parse(DataTable table)
        {
            TableDef tb = new TableDef(table.TableName);
            foreach (DataColumn col in table.Columns)
                tb.Columns.Add(ParseColumn(col));

            return tb;
        }

        private static ColumnDef ParseColumn(DataColumn col)
        {
            // The caption becomes the display name; DataColumn.Caption returns ColumnName when no
            // caption is set. Only the data type is carried into MetaType, so length, nullability
            // and keys are not copied.
            return new ColumnDef(col.ColumnName, col.Caption, MetaType.CreateDefault(col.DataType));
        }
    }
}
