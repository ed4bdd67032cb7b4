/*
 * A data row whose cells are the column totals: each read or write goes to the column's Sum and
 * not to a value stored in the row.
 */
using System;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DataForm {


    [Serializable]
    sealed class DFSumDataRow : DFDataRow {


        public DFSumDataRow(DFDataColumnCollection columns, int rowID)
            : base(columns, rowID) {
        }


        /// <summary>
        /// Sum lives on the column, so every DFSumDataRow that indexes the same column sees the
        /// same value.
        /// </summary>
        public override object this[IDFDataColumn col] {
            get {
                return col.Sum;
            }
            set {
                col.Sum = value;
            }
        }
    }

}
