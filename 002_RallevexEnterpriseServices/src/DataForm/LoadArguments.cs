/*
 * Carries the query for a load together with a total count and the column numbers to sum and
 * group-sum. The two column lists are created with the object and exposed only through getters, so
 * callers fill them in place rather than replace them. TotalCount is a long and starts at zero
 * until set.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DataForm
{
    /// <summary>
    /// 查询后返回对象
    /// </summary>
    [Serializable]
    public class LoadArguments
    {
        private long mTotalCount;

        private IList<int> mSumColumns = new LazyList<int, List< int >>();
        private IList<int> mGroupSumColumns = new LazyList<int, List<int>>();
        private DQueryDom mDQuery;

        public LoadArguments(DQueryDom dquery)
        {
            mDQuery = dquery;
        }

        public long TotalCount
        {
            get { return mTotalCount; }
            set { mTotalCount = value; }
        }

        public IList<int> SumColumns
        {
            get
            {
                return mSumColumns;
            }
        }

        public IList<int> GroupSumColumns
        {
            get
            {
                return mGroupSumColumns;
            }
        }
        public DQueryDom DQuery
        {
            get
            {
                return mDQuery;
            }
            set
            {
                mDQuery = value;
            }
        }
    }

}
