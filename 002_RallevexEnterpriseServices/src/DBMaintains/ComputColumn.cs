/*
 * Gives a transfer column a value computed by subscribers. GetValue wraps the source row in event
 * args, raises ColumnComputing, and returns whatever Result a handler left there.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Rallevex.Utils;
using Rallevex.EnterpriseServices.DataDictionary;

namespace Rallevex.EnterpriseServices.DBMaintains
{
    public class ComputColumn : TransferColumn
    {
        public ComputColumn(string colName) : base(colName) { }

        public override object GetValue(OrderedDictionary rowData)
        {
            ColumnComputingEventArgs e = new ColumnComputingEventArgs(rowData);
            OnColumnComputing(e);
            // With no subscriber attached, the result is whatever the args held before any handler
            // ran.
            return e.Result;
        }

        #region ColumnComputing 事件
        public event EventHandler<ColumnComputingEventArgs> ColumnComputing;

        protected virtual void OnColumnComputing(ColumnComputingEventArgs e)
        {
            if (ColumnComputing != null)
                ColumnComputing(this, e);
        }
        #endregion
    }



}
