/*
 * Forms one link in a FROM chain: a left source that may itself be a join, a single right table, a
 * join type and the ON condition. BuildJoin works from the left, building the left chain first and
 * then adding this join for the right table's alias with its condition resolved and built. Build
 * and Clone also forward to both sides.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    using System;
    using Rallevex.EnterpriseServices.SqlDoms;
    using PCheck = Rallevex.Utils.PCheck;

    //-------------------
    /// <summary>
    /// 表示表列表读取，相当于 SqlJoin 
    /// </summary>
    [Serializable]
    public sealed class DQJoinDmoSource : IDQDmoSource, ICloneable
    {
        private readonly JoinType mJoinType;
        private readonly IDQDmoSource mFirst;
        /// <summary>
        /// The right side is always a single table, so a join chain nests only on the left.
        /// </summary>
        private readonly DQDmoSource mSecond;
        private readonly IDQExpression mCondition;

        public DQJoinDmoSource(JoinType joinType, IDQDmoSource first, DQDmoSource second,
            IDQExpression joinCondition)
        {
            PCheck.IsNotNullA(first, "left");
            PCheck.IsNotNullA(second, "right");
            PCheck.IsNotNullA(joinCondition, "joinCondition");

            this.mJoinType = joinType;
            this.mFirst = first;
            this.mSecond = second;
            this.mCondition = joinCondition;
        }

        public JoinType Type 
        {
            get { return mJoinType; }
        }

        public IDQDmoSource First 
        {
            get { return mFirst; }
        }

        public DQDmoSource Second 
        {
            get { return mSecond; }
        }

        public IDQExpression Condition 
        {
            get { return mCondition; }
        }

        public void BuildJoin(JoinManager joinMan)
        {
            PCheck.IsNotNullA(joinMan, "joinMan");

            // Handles the left chain first, so earlier tables are joined before this join's
            // condition is resolved.
            mFirst.BuildJoin(joinMan);

            // C# evaluates the target of the assignment first, so AddJoin runs before
            // BuildCondition, and the right table is already joined when its condition is
            // resolved.
            joinMan.AddJoin(mJoinType, mSecond.Alias).JoinCondition = BuildCondition(joinMan);
        }

        private ISqlDom BuildCondition(JoinManager joinMan)
        {
            // ResolveJoin comes before Build, as elsewhere in the tree.
            mCondition.ResolveJoin(joinMan);
            return mCondition.Build(joinMan);
        }

        public object Clone()
        {
            // Second.Clone returns the same DQDmoSource instance, so the clone shares the right
            // table with the original while the left chain and the condition are cloned.
            return new DQJoinDmoSource(Type, (IDQDmoSource)First.Clone(),
                (DQDmoSource)Second.Clone(), (IDQExpression)Condition.Clone());
        }

        /// <summary>
        /// Forwards to both sides. DQDmoSource.Build adds nothing, so plain tables write nothing to
        /// the select here.
        /// </summary>
        public void Build(JoinManager joinMan, SelectDom select) {
            First.Build(joinMan, select);
            Second.Build(joinMan, select);
        }

        public void Accept(IDQueryDomVisitor visitor) {
            visitor.VisitJoinDmoSource(this);
        }
    }
    //-------------------
}
//-----------
// EOF
