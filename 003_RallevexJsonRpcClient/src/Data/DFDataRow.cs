/*
 * Represents one row as a position, not as a copy of data. It keeps only the shared column
 * collection and its own index, and every read or write is forwarded to a column. The column can
 * be given directly, by ordinal or by name. Values enumerates the row's cells in column order.
 */
namespace Rallevex.JsonRpc.Client.Data
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

    /// <summary>存储一行数据</summary>
    /// <remarks>
    /// 这个类存储一行数据。DataTable包含的表格包括N行和F列，这一行
    /// 仅仅储存N行中的其中一行。
    /// </remarks>
    /// <example>
    /// <code>
    /// var row=dataTable.Rows[i];
    /// var name=row["姓名"];
    /// var description=row["备注"] ?? "此人没有备注";
    /// </code></example>
    [Serializable]
    public class DFDataRow {
        private readonly DFDataColumnCollection mColumns;
        private readonly int mRowID;

        /// <summary>
        /// No values are stored here, and the column collection is shared with the table, so
        /// columns added later are also seen through existing row objects.
        /// </summary>
        internal DFDataRow(DFDataColumnCollection columns,int rowID) {
            mRowID=rowID;
            mColumns=columns;
        }
        /// <summary>当前行编号</summary>
        /// <remarks>
        ///  用来标记当前行是第几参与运算的，从0开始标记。
        ///  不等于数据源的行的ID
        /// </remarks>
        public int RowID {
            get {
                return mRowID;
            }
        }

        /// <summary>使用具体的DFDataColumn索引列</summary>
        public virtual object this[DFDataColumn col] {
            get {
                return col[this];
            }
            set {
                col[this]=value;
            }
        }

        /// <summary>按照列的序号索引列</summary>
        public object this[int index] {
            get {
                return this[this.mColumns[index]];
            }
            set {
                this[this.mColumns[index]]=value;
            }
        }

        /// <summary>按列名索引列</summary>
        public object this[string name] {
            get {
                // Name lookup goes through IndexByName, an ordinal linear scan over the columns.
                return this[mColumns.IndexByName(name)];
            }
            set {
                this[mColumns.IndexByName(name)]=value;
            }
        }

        /// <summary>值集合</summary>
        public IEnumerable<object> Values {
            get {
                // Lazily evaluated: each cell is read only when the sequence is enumerated, in
                // column order.
                return from x in mColumns
                        select this[x];
            }
        }
    }
}
