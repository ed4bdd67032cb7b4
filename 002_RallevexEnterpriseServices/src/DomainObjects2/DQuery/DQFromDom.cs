/*
 * Holds the table source of a query's FROM clause, either a single DQDmoSource or a chain of
 * DQJoinDmoSource nodes. AddJoin wraps the current source as the left side of a new join, so the
 * chain grows to the left: starting from A, joining B then C gives Join(Join(A, B), C). The root
 * source is the leftmost table, found by following First until a DQDmoSource is reached. BuildJoin
 * and Build forward to the current source.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    using System;
    using Rallevex.EnterpriseServices.SqlDoms;
    using Rallevex.Utils;
    using PCheck = Rallevex.Utils.PCheck;

    //-------------------
    /// <summary>
    /// 表示一个查询中的FROM 语句
    /// </summary>
    [Serializable]
    public sealed class DQFromDom : IDQueryDom
    {
        //查询的表，可以为 SqlExpression 的任何形式，但只能选取一个表
        private IDQDmoSource mDmoSource;

        /// <summary>
        /// 用于快速创建查询对象
        /// </summary>
        [NonSerialized]
        private DQDmoSource mRootSource;

        //------------外部方法定义区---------
        //--内部构造函数
        internal DQFromDom(DQDmoSource dmoSource) {
            mDmoSource = dmoSource;
            mRootSource = dmoSource;
        }

        internal DQFromDom(IDQDmoSource dmoSource) {
            mDmoSource = dmoSource;
            // Walks the chain to find the root table when given a join.
            mRootSource = GetRootSource(dmoSource);
        }

        private static DQDmoSource GetRootSource(IDQDmoSource dmoSource) {
            if (dmoSource is DQDmoSource) return (DQDmoSource)dmoSource;
            DQJoinDmoSource joinSource = dmoSource as DQJoinDmoSource;
            // A source that is neither a DQDmoSource nor a DQJoinDmoSource fails this check.
            PCheck.IsNotNull(joinSource, "Internal error: e9688e5c-a408-4b79-b347-e88d3f73f44e");
            return GetRootSource(joinSource.First);
        }

        /// <summary>
        /// 得到查要查询的表数据源
        /// </summary>
        public IDQDmoSource DmoSource
        {
            get { return mDmoSource; }
        }

        public DQDmoSource RootSource
        {
            get
            {
                // mRootSource is not serialized and the copy constructor does not set it. After
                // deserializing or cloning it is null, so it is recomputed here on first use.
                if (mRootSource == null)
                    mRootSource = GetRootSource(DmoSource);

                return mRootSource;
            }
        }

        public void AddJoin(JoinType joinType, DQDmoSource dmoSource, IDQExpression joinCondition)
        {
            // The existing source becomes First of the new join, so RootSource stays the same
            // after any number of joins.
            mDmoSource = new DQJoinDmoSource(joinType, mDmoSource, dmoSource, joinCondition);
        }

        internal void BuildJoin(JoinManager joinMan)
        {
            DmoSource.BuildJoin(joinMan);
        }

        private DQFromDom(DQFromDom from)
        {
            // Clones the whole source chain; plain DQDmoSource nodes come back as the same
            // instances.
            mDmoSource = (IDQDmoSource)from.mDmoSource.Clone();
        }

        public object Clone()
        {
            return new DQFromDom(this);
        }

        internal void Build(JoinManager joinMan, SelectDom select) {
            this.DmoSource.Build(joinMan, select);
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitFrom(this);
        }
    }
    //-------------------
}
//-----------
// EOF
