/*
 * Carries one page of query results together with the total number of matching records across all
 * pages. Both values are fixed at construction, and the class is marked serializable.
 */
using System;
using System.Collections;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
    /// <summary>
    /// 用于处理分页数据。<remarks>包含总页数和当前页数据</remarks>
    /// </summary>
    [Serializable]
    public sealed class DmoPagedData
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="data">分页数据</param>
        public DmoPagedData(IList data) : this(data.Count, data)
        {            
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DmoPagedData(long totalCount, IList data)
        {
            // The one-argument constructor passes data.Count, so the total equals the page size: a
            // list of 20 items gives TotalCount 20. A null list fails there before this line runs.
            mTotalCount = totalCount;
            mData = data;
        }

        /// <summary>
        /// 总记录数
        /// </summary>
        public long TotalCount
        {
            get { return mTotalCount; }
        }

        /// <summary>
        /// 当前数据
        /// </summary>
        public IList Data
        {
            get { return mData; }
        }


        readonly long mTotalCount;
        readonly IList mData;
    }
}
