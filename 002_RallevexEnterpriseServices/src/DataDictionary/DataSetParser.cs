/*
 * Builds a Dictionary from a DataSet, with one TableDef per DataTable made by DataTableParser and
 * no views.
 */
using System.Collections.Generic;
using System.Data;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 数据集转换
    /// </summary>
    public static class DataSetParser
    {
        /// <summary>
        /// 转换数据集
        /// </summary>
        /// <param name="ds">数据集</param>
        /// <returns>数据库字典</returns>
        public static Dictionary Parse(DataSet ds)
        {
            Dictionary dict = new Dictionary();
            // Two DataTables whose names differ only in case share one key in Tables, so the
            // second Add is rejected.
            foreach (DataTable dataTable in ds.Tables)
                dict.Tables.Add(DataTableParser.Parse(dataTable));

            return dict;
        }
    }
}
