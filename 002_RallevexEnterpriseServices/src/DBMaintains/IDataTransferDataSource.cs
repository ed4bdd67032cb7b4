/*
 * A disposable, reader-style row source: call Open, advance with Read, and take each row from
 * CurrentRow as an OrderedDictionary that keeps column order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Rallevex.EnterpriseServices.DBMaintains {
    public interface IDataTransferDataSource : IDisposable {
        void Open();
        Boolean Read();
        OrderedDictionary CurrentRow { get; }
    }
}
