/*
 * Writes a two-sided SQL join into the build context: the left source, the keyword for the join
 * type, the right source, then ON and the condition. The condition may be replaced after
 * construction, but it must be set before Build because Build calls it directly.
 */
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SqlDoms
{
    /// <summary>
    /// left [LEFT|RIGHT|FULL|INNER] JOIN right ON condition
    /// </summary>
    [Serializable]
    public sealed class JoinTableSource : ISqlDom
    {
        private readonly ISqlDom mLeft;
        private readonly ISqlDom mRight;
        private readonly JoinType mJoinType;
        private ISqlDom mJoinCondition;

        public JoinTableSource(ISqlDom left, ISqlDom right, ISqlDom joinCondition, JoinType joinType)
        {
            mLeft = left;
            mRight = right;
            mJoinCondition = joinCondition;
            mJoinType = joinType;
        }

        /// <summary>
        /// Settable after construction: the condition is often built after the join is added.
        /// </summary>
        public ISqlDom JoinCondition
        {
            get { return mJoinCondition; }
            set { mJoinCondition = value; }
        }

        public BuildStates Build(BuildContext context)
        {
            mLeft.Build(context);
            // Each keyword carries its own surrounding spaces, so both sources are written without
            // padding. For example, Left over sources a and b gives "a LEFT JOIN b ON cond".
            switch (mJoinType)
            {
                case JoinType.Left:
                    context.Append(" LEFT JOIN ");
                    break;
                case JoinType.Right:
                    context.Append(" RIGHT JOIN ");
                    break;
                case JoinType.Full:
                    context.Append(" FULL JOIN ");
                    break;
                case JoinType.Inner:
                    context.Append(" INNER JOIN ");
                    break;
                // A value outside the four join types is reported through PCheck. The throw that
                // follows ensures the method never goes on to write the right side.
                default:
                    PCheck.UnknownEnumValue(mJoinType);
                    throw new InvalidOperationException("Internal error: a6945897-2004-4613-a8e5-54a8f3bc918c");
            }
            mRight.Build(context);
            context.Append(" ON ");
            mJoinCondition.Build(context);
            return BuildStates.None;
        }
    }
}
