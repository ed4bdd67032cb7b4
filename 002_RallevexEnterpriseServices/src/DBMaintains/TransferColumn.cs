/*
 * Abstract column that computes an output value from a row dictionary keyed by column name. The
 * subclass clamps DateTime values into the SQL Server smalldatetime range.
 */
using System;
using System.Collections.Specialized;

namespace Rallevex.EnterpriseServices.DBMaintains
{
    public abstract class TransferColumn
    {
        private readonly string m_column;

        public abstract object GetValue(OrderedDictionary rowData);

        protected TransferColumn(string colName)
        {
            m_column = colName;
        }

        public string Column
        {
            get { return m_column; }
        }
    }

    internal sealed class ToSqlServerSmallDateTimeTransferColumn : TransferColumn {
        private static readonly DateTime Min = new DateTime(1900, 1, 1);
        private static readonly DateTime Max = new DateTime(2079, 6, 6);

        public ToSqlServerSmallDateTimeTransferColumn(string colName)
            : base(colName) {
        }

        /// <summary>
        /// DBNull passes through unchanged. For example, 1850-03-01 becomes 1900-01-01. Max is
        /// midnight, so any time later on 2079-06-06 is also clamped to midnight. The value must be
        /// a DateTime, or the cast throws.
        /// </summary>
        public override object GetValue(OrderedDictionary row) {
            var val = row[Column];
            if (val == DBNull.Value) return val;
            var dt = (DateTime)row[Column];
            if (dt > Max) return Max;
            if (dt < Min) return Min;
            return dt;
        }
    }
}
