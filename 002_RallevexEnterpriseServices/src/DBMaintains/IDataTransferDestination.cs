/*
 * A disposable row sink: call Open, Write rows as OrderedDictionary instances in column order,
 * then call Close.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Rallevex.EnterpriseServices.DBMaintains {
    public interface IDataTransferDestination : IDisposable {
        void Open();
        void Close();
        void Write(OrderedDictionary row);        
    }
}
