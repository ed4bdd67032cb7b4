/*
 * Represents a row as only an index (RowID) plus a reference to the table's columns; the row holds
 * no values itself. Every read or write goes through the column's indexer with the row, so each
 * column decides the storage. Buffered columns index their arrays by RowID, and computed columns
 * call their delegate. Access by position or by name first resolves the column and then takes that
 * same path.
 */
using System;
using Rallevex.Utils;
using System.Collections.Generic;

using System.Linq;

namespace Rallevex.EnterpriseServices.DataForm
{
    [Serializable]
    public class DFDataRow
    {
        private readonly DFDataColumnCollection mColumns;
        private readonly int mRowID;

        internal DFDataRow(DFDataColumnCollection columns,int rowID)
        {
            mRowID = rowID;
            mColumns = columns;
        }

        public int RowID
        {
            get
            {
                return mRowID;
            }
        }



        public virtual object this[IDFDataColumn col]
        {
            get
            {
                return col[this];
            }
            set
            {
                col[this] = value;
            }
        }

        public object this[int index]
        {
            get
            {
                return this[mColumns[index]];
            }
            set
            {
                this[mColumns[index]] = value;
            }
        }

        public object this[string name]
        {
            get
            {
                // Each access by name scans the columns linearly, so loops are cheaper if they
                // resolve the column once and use the column indexer.
                return this[mColumns.IndexByName(name)];
            }
            set
            {
                this[mColumns.IndexByName(name)] = value;
            }
        }

        public virtual string GetDisplayString(IDFDataColumn col)
        {
            return col.ToDisplayString(this);
        }

        public string GetDisplayString(int index)
        {
            return GetDisplayString(mColumns[index]);
        }

        public IEnumerable<object> Values
        {
            get
            {
                // Values are read lazily, in column order, each time the sequence is enumerated.
                return mColumns.Select(x => this[x]);
            }
        }
    }
}
