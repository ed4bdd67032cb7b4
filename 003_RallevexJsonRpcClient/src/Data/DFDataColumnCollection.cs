/*
 * Holds a table's columns, keyed by column name. Any column inserted or replaced is sized to the
 * row collection's current capacity, so its storage matches the rows that already exist.
 */
namespace Rallevex.JsonRpc.Client.Data
{
	using System;
    using System.Collections.ObjectModel;

    /// <summary>DFDataColumn集合</summary>
    public sealed class DFDataColumnCollection : KeyedCollection<string,DFDataColumn> {
        private readonly DFDataTable mOwner;

        internal DFDataColumnCollection(DFDataTable owner) {
            this.mOwner = owner;
        }

        /// <summary>从新设置指定位置的项目</summary>
        protected override void SetItem(int index, DFDataColumn item) {
            base.SetItem(index,item);
            OnAddColumn(item);
        }

        /// <summary>
        /// Skipped when the capacity is zero; otherwise a column added to a table whose rows have
        /// capacity 50 is given SetCapacity(50).
        /// </summary>
        private void OnAddColumn(DFDataColumn item) {
            if(mOwner.Rows.Capacity != 0){
                item.SetCapacity(mOwner.Rows.Capacity);
            }
        }

        protected override string GetKeyForItem(DFDataColumn item) {
            return item.Name;
        }

        /// <summary>插入一项</summary>
        protected override void InsertItem(int index, DFDataColumn item) {
            base.InsertItem(index,item);
            OnAddColumn(item);
        }

        /// <summary>
        /// A linear scan with ordinal, case-sensitive comparison, used by the DFDataRow name
        /// indexer.
        /// </summary>
        internal DFDataColumn IndexByName(string name) {
            foreach (var col in this)
            {
                if (CompareColName(name,col))
                {
                    return col;
                }
            }
            PCheck.Fail("没有名为'{0}'的DFDataColumn", name);
            return null;
        }

        private static bool CompareColName(string name, DFDataColumn col) {
            return String.CompareOrdinal(name, col.Name) == 0;
        }
        
        /// <summary>
        /// Returns the position of the first column whose name matches ordinally;
        /// DFDataTable.GetOrdinal treats -1 as no match.
        /// </summary>
        internal int GetOrdinal(string name) {
            return this.IndexOf(x=>CompareColName(name,x));
        }
    }
}
