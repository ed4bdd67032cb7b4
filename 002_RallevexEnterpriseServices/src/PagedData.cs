/*
 * Carries paging data: PagedData pairs an untyped data object with a total count and is
 * serializable, while PagedDataLoaderArguments holds an immutable filter, sort order, page number
 * and page size.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;

namespace Rallevex.EnterpriseServices
{
    [Serializable]
    public sealed class PagedData
    {
        public PagedData(long totalCount, object data)
        {
            mTotalCount = totalCount;
            mData = data;
        }

        public long TotalCount { get { return mTotalCount; } }
        public object Data { get { return mData; } }

        private readonly long mTotalCount;
        private readonly object mData;
    }

    public sealed class PagedDataLoaderArguments
    {
        /// <summary>
        /// A page size of int.MaxValue makes a single page large enough for every row.
        /// </summary>
        public const int PageSize_All = int.MaxValue;

        public PagedDataLoaderArguments(WhereDom where, OrderByDom orderBy, int pageNo, int pageSize)
        {
            Where = where;
            OrderBy = orderBy;
            PageNo = pageNo;
            PageSize = pageSize;
        }

        public readonly WhereDom Where;
        public readonly OrderByDom OrderBy;
        public readonly int PageNo;
        public readonly int PageSize;
    }
}
