/*
 * Pairs a DFDataTable with a total row count that can be larger than the number of rows the table
 * holds. It is exposed as an RPC object at the given ErtPath.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.JsonRpc;
using Rallevex.Utils;
using Rallevex.Utils.Collections;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DataForm {
    [RpcObject]
    [Serializable]
    [ErtPath("/sbin/PagedDFDataTable")]
    public sealed class PagedDFDataTable {

        readonly long mTotalCount;

        readonly DFDataTable mData;

        /// <summary>
        /// Leaves TotalCount at 0 and Data at null.
        /// </summary>
        private PagedDFDataTable() { }

        /// <summary>
        /// Treats the table as holding every row, so TotalCount equals data.Rows.Count.
        /// </summary>
        public PagedDFDataTable(DFDataTable data) : this(data.Rows.Count, data) { }

        /// <summary>
        /// Used by JSON deserialization. Data must not be null, but totalCount is stored without
        /// any range check.
        /// </summary>
        [JsonConstructor]
        public PagedDFDataTable(long totalCount, DFDataTable data) {
            PCheck.IsNotNullA(data, "data");
            this.mTotalCount = totalCount;
            this.mData = data;
        }

        public long TotalCount {
            get { return this.mTotalCount; }
        }

        public DFDataTable Data {
            get { return this.mData; }
        }
    }

}
