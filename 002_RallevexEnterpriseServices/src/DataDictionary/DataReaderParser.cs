/*
 * Builds a TableDef from the schema table that an IDataReader reports. Each schema row becomes a
 * ColumnDef holding its type, length, precision, scale and nullability. Columns are placed by
 * ColumnOrdinal and added to the table only after every row has been read. Rows flagged IsKey are
 * added to the table's primary key as they are met.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Rallevex.Utils.Data;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataDictionary
{
    /// <summary>
    /// 从ado.net的IDataReader解析数据字典 
    /// </summary>
    public static class DataReaderParser
    {
        /// <summary>
        /// 根据Reader的Schema解析表定义，不区分是否自增列
        /// </summary>
        /// <param name="reader">ado.net的IDataReader</param>
        /// <param name="tableName">将Reader解析为什么表名?</param>
        /// <returns>TableDef实例</returns>
        public static TableDef Parse(IDataReader reader, string tableName)
        {
            TableDef tbl = new TableDef(tableName);
            DataTable schema = reader.GetSchemaTable();

            // ordinal是从0开始的
            ColumnDef[] cols = new ColumnDef[schema.Rows.Count];

            // Each row fills the array slot given by its ordinal. The final column order follows
            // ColumnOrdinal, not the order of the schema rows.
            foreach (DataRow row in schema.Rows)
            {
                string colName = (string)row["ColumnName"];
                int ordinal = (int)row["ColumnOrdinal"];
                Type dotnetType = (Type)row["DataType"];
                ColumnDef columnDef = new ColumnDef(colName, MetaType.CreateDefault(dotnetType));

                // A second row with the same ordinal throws. An ordinal at or beyond the row count
                // fails on the array index instead.
                if (cols[ordinal] != null)
                    throw new ApplicationException("reader的Schema字段的下标错误(重复下标)");

                cols[ordinal] = columnDef;
                // ColumnSize is cast straight to int, so a DBNull here would throw.
                columnDef.Meta.Length = (int)row["ColumnSize"];

                // 精度和小数位数的首字母一定要大写
                if (!row.IsNull("NumericPrecision"))
                    columnDef.Meta.Precision = Convert.ToByte(row["NumericPrecision"]);

                if (!row.IsNull("NumericScale"))
                    columnDef.Meta.Scale = Convert.ToByte(row["NumericScale"]);

                // Written after the MetaType is set, so AllowNull comes from the schema and not
                // from the type default.
                columnDef.AllowNull = (bool)row["AllowDBNull"];

                // 是主键列吗?
                if ((bool)row["IsKey"])
                {
                    // Key columns join the primary key in schema-row order, so a composite key
                    // follows that order rather than the ordinal order.
                    tbl.CreateOrAddPrimarKey(columnDef.PhyName, null, true); 
                }
            }

            // Ordinals are unique and there are as many slots as rows. By this point every slot is
            // therefore filled.
            tbl.Columns.AddRange(cols); // 添加到目标表，作为正式的列存在

            return tbl;
        }

    }
}
