/*
 * Ties a table's columns and rows together. The column collection is created with a back-reference
 * to the table, and the row collection then receives those columns and the initial capacity, so
 * rows and columns share their sizing. An optional sum row is created lazily on first access and
 * uses the same columns.
 */
namespace Rallevex.JsonRpc.Client.Data
{
	using System;
    
    /// <summary>数据表</summary>
    /// <remarks>
    /// DFData是DataFlow的数据格式缩写。这是DataFlow在系统间传输数据格式。
    /// 以表的方式组织数据。一个数据表有指定的列，当插入数据时每一项必须有数据，
    /// 如果没有特定值也必须填写存根值。特殊情况下使用SumRow插入数据，SumRow
    /// 包含所有列（既列集），但只有一行，一行存储各种聚合数据。
    /// </remarks>
    /// <example>
    /// 使用指定的容量构造
    /// <code>var dt = new DFDataTable(128);</code>
    /// 插入一行
    /// <code>
    /// dt.Rows.NewRow(new object[]{2013000024, 25298534, 32131905});
    /// </code>
    /// 获得一行
    /// <code>
    /// var row = dt.Rows[0];
    /// (int)row[0], (int)row[1], (int)row[2];
    /// </code>
    /// </example>
    public sealed class DFDataTable {
        private readonly DFDataRowCollection mRows;
        private DFDataRow mSumRow;
        private readonly DFDataColumnCollection mColumns;

        /// <summary>构造</summary>
        /// <remarks>使用默认的容量创建对象</remarks>
        public DFDataTable()
            : this(50) {
        }

        /// <summary>构造</summary>
        public DFDataTable(int capacity) {
            // Order matters: the row collection needs the column collection, and each column reads
            // Rows.Capacity when it is added.
            mColumns=new DFDataColumnCollection(this);
            mRows = new DFDataRowCollection(mColumns,capacity);
        }

        /// <summary>行</summary>
        public DFDataRowCollection Rows {
            get {
                return mRows;
            }
        }

        /// <summary>合计行</summary>
        /// <remarks>此行必须与Columns中的列匹配</remarks>
        public DFDataRow SumRow {
            get {
                // The sum row is a DFSumDataRow with Int32.MaxValue as its RowID. Reading this
                // property creates it, and HasSumRow is true from then on.
                return mSumRow ?? (mSumRow = new DFSumDataRow(mColumns,Int32.MaxValue));
            }
        }

        /// <summary>是否拥有合计行</summary>
        public bool HasSumRow {
            get {
                return (mSumRow != null);
            }
        }

        /// <summary>列</summary>
        public DFDataColumnCollection Columns {
            get {
                return mColumns;
            }
        }

        /// <summary>返回列的序号</summary>
        public int GetOrdinal(string name) {
            // Names match ordinally, so the lookup is case-sensitive.
            int iRet = this.Columns.GetOrdinal(name);
            if(iRet == -1)
                PCheck.Fail("DFDataTable中没有'{0}'的列", name);
            
            return iRet;
        }

    }

}
