/*
 * Walks a DataTable's rows in order as a transfer data source, copying each row into one reused
 * ordered dictionary keyed by column name. Open rewinds to the first row. Dispose does nothing, so
 * the table stays with the caller.
 */
using System;
using System.Data;
using System.Collections.Specialized;
namespace Rallevex.EnterpriseServices.DBMaintains
{
    public class DataTableDataSource : IDataTransferDataSource
    {
        readonly DataTable mDataTable;
        private int mIndex = 0;
        private readonly OrderedDictionary mCurrentRow;

        /// <summary>
        /// [ctor]
        /// </summary>
        public DataTableDataSource(DataTable dt)
        {
            mDataTable = dt;
            mCurrentRow = new OrderedDictionary(dt.Columns.Count);
        }

        #region IDataTransferDataSource ³ÉÔ±
       

        public void Open()
        {
            mIndex = 0;
        }

        #endregion

        #region IDisposable ³ÉÔ±

        public void Dispose()
        {
            
        }

        public bool Read()
        {
            bool flag = mIndex < mDataTable.Rows.Count;
            if (flag)
            {
                // Assigning by column name adds the keys on the first Read and overwrites them
                // afterwards, so CurrentRow is empty until then.
                foreach (DataColumn c in mDataTable.Columns)
                    mCurrentRow[c.ColumnName] = mDataTable.Rows[mIndex][c];
                mIndex++;
            }
            return flag;
        }

        public OrderedDictionary CurrentRow
        {
            get { return mCurrentRow; }
        }
        #endregion
    }
}
