/*
 * Inserts rows, each given as an ordered dictionary, into the database table a TableDef describes.
 * The first Write can run the generated CREATE TABLE. It then builds one insert from that row's
 * keys and caches it, and every later Write reuses it through the same ISqlUtil. Open, Close and
 * Dispose are empty, so this class holds no connection state.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.Utils.Data;
using System.Collections.Specialized;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DBMaintains
{
    public sealed class DbTableDestination : IDataTransferDestination
    {
        private readonly TableDef mTable;
        private readonly ISqlUtil mSqlUtil;
        private readonly bool mCreateTable;
        /// <summary>
        /// Built lazily on the first Write and kept for the object's lifetime, so the first row
        /// fixes its column list.
        /// </summary>
        private SqlExecutor mInsertSql;

        #region Constructor
        public DbTableDestination(TableDef table, ISqlUtil sqlUtil)
            : this(table, sqlUtil, false)
        {
        }

        public DbTableDestination(TableDef table, ISqlUtil sqlUtil, bool createTable)
        {
            this.mTable = table;
            this.mSqlUtil = sqlUtil;
            this.mCreateTable = createTable;
        }
        #endregion

        #region IDataTransferDestination implementation
        public void Open()
        {
        }

        private SqlExecutor GetInsertSql(OrderedDictionary row)
        {
            // Returning here also means the table is created at most once, on the first row.
            if (mInsertSql != null) return mInsertSql;

            if (this.mCreateTable)
            {
                string sql = DbFactory.GetFactory(this.mSqlUtil).
                        CreateSqlGenerator().GenCreateTable(mTable);
                TraceLog.NewLine(this, "Create Table: {0}", sql);
                mSqlUtil.ExecuteNonQuery(sql);
            }

            // Generate insert statement out of table column list and data row
            this.mInsertSql =
                SqlDom.Build(TableSqlCreator.CreateInsert(this.mTable, this.GetCols(row)), this.mSqlUtil);
            TraceLog.NewLine(this, "Create Insert sql: {0}", this.mInsertSql.Sql);

            return this.mInsertSql;
        }


        public void Write(OrderedDictionary row)
        {
            SqlExecutor insertSql = GetInsertSql(row);
            // Values are bound by position, so every row must carry the same keys in the same
            // order as the first one.
            for (int i = 0; i < row.Count; i++)
                insertSql[i] = row[i];

            try
            {
                insertSql.ExecuteNonQuery(mSqlUtil);
            }
            catch (SqlUtilException ex)
            {
                // The original SQL error stays as the inner exception.
                throw new InValidValueException(ex.Message, ex);
            }
        }

        public void Dispose()
        {
        }

        public void Close()
        {
        }

        #endregion

        /// <summary>
        /// The insert's column order follows the row's key order.
        /// </summary>
        private IEnumerable<ColumnDef> GetCols(OrderedDictionary row)
        {
            List<ColumnDef> cols = new List<ColumnDef>(row.Count);
            foreach (string key in row.Keys)
                cols.Add(this.mTable.Columns[key]);
            return cols;
        }
    }
}
