/*
 * Holds a table's columns and rows, with the row collection built over the same column set so rows
 * read and write through the columns. The capacity, 50 by default, is only the starting room; the
 * row collection grows it as rows are added. The sum row is created on the first read of SumRow,
 * and HasSumRow reports whether that has happened without creating it.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm
{
    [Serializable]
    public sealed class DFDataTable
    {
        #region [Private Constructor]
        
		private readonly DFDataRowCollection mRows;
        private DFDataRow mSumRow;
        private readonly DFDataColumnCollection mColumns;

		public DFDataTable() : this(50)
		{
			
		}

        public DFDataTable(int capacity)
        {
            mColumns = new DFDataColumnCollection(this);
            mRows = new DFDataRowCollection(mColumns, capacity);
        }

		/// <summary>
        /// Rows数组, 从Columns属性得到。
        /// </summary>
        public DFDataRowCollection Rows
        {
            get
            {
                return mRows;
            }
        }

        public DFDataRow SumRow
        {
            get
            {
                // The sum row gets index int.MaxValue rather than a position in Rows.
                return mSumRow ?? (mSumRow = new DFSumDataRow(mColumns, int.MaxValue));
            }
        }

        public bool HasSumRow
        {
            get { return mSumRow != null; }
        }

		/// <summary>
        /// 列数据集合
        /// </summary>
        public DFDataColumnCollection Columns
        {
            get
            {
                return mColumns;
            }
        }

        #endregion

    	/// <summary>
        /// 通过表头名称(大小写敏感)得到列号
        /// </summary>
        public int GetOrdinal(string name)
        {
            // This is a linear search, and the ordinal comparison means "Name" and "name" differ.
            // When no column matches, PCheck.Fail reports it, and -1 is returned if that call
            // returns.
            for (int i = 0; i < Columns.Count; i++)
            {
                if (string.Equals(name, Columns[i].Name, StringComparison.Ordinal))
                {
                    return i;
                }
            }
            PCheck.Fail("DFDataTable中没有'{0}'的列", name);
            return -1;
        }
    }
}
