/*
 * Parts of a parsed DQL statement that build into the domain query model. FromPart holds the root
 * alias and its joins and turns them into a DQFromDom. GroupByPart appends its expressions to a
 * DQueryDom's group-by list, and JoinPart is an immutable record of join type, alias and
 * condition.
 */
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
    internal sealed class FromPart
    {
        private readonly JoinAlias mAlias;

        private readonly IList<JoinPart> mJoinParts = new LazyList<JoinPart, List<JoinPart>>();

        public FromPart(JoinAlias alias)
        {
            mAlias = alias;
        }

        public JoinAlias Alias
        {
            get { return mAlias; }
        }

        public IList<JoinPart> JoinParts
        {
            get { return mJoinParts; }
        }

        #region 源构建 成员

        public DQFromDom Build(DqlContext context)
        {
            var result = new DQFromDom(new DQDmoSource(Alias));
            // Joins are added in the order AddJoin received them, each condition built with the
            // same context; a condition that builds to null is passed on as is.
            foreach (var joinPart in mJoinParts)
            {
                result.AddJoin(joinPart.Type, new DQDmoSource(joinPart.Alias), joinPart.Condition.Build(context));
            }
            return result;
        }

        #endregion

        public void AddJoin(JoinPart part)
        {
            mJoinParts.Add(part);
        }
    }

    internal class GroupByPart
    {
        #region 属性

        public IList<IExpression> Expressions
        {
            get { return mExpressions; }
        }

        #endregion

        public void Build(DQueryDom dquery, DqlContext context)
        {
            // Adds to whatever the group-by list already holds rather than replacing it. It goes
            // in list order and does not skip expressions that build to null.
            foreach (IExpression expr in Expressions)
            {
                dquery.GroupBy.Expressions.Add(expr.Build(context));
            }
        }

        private readonly IList<IExpression> mExpressions = new LazyList<IExpression, List<IExpression>>();
    }

    internal class JoinPart
    {
        private readonly JoinAlias mAlias;
        private readonly IExpression mCondition;
        private readonly JoinType mType;

        public JoinPart(JoinType type, JoinAlias alias, IExpression condition)
        {
            mType = type;
            mAlias = alias;
            mCondition = condition;
        }

        public JoinType Type
        {
            get { return mType; }
        }

        public IExpression Condition
        {
            get { return mCondition; }
        }

        public JoinAlias Alias
        {
            get { return mAlias; }
        }
    }
}
