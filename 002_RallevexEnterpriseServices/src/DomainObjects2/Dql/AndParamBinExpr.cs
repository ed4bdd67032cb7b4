/*
 * Base for binary DQL expressions that build both operands and combine them through doBuild.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
    internal abstract class AndParamBinExpr : BinExprBase, IExpression
    {
        protected AndParamBinExpr(IExpression left, IExpression right, int priority)
            : base(left, right, priority)
        {
        }

        #region IExpressionTreeNode 成员

        public IDQExpression Build(DqlContext context)
        {
            IDQExpression left = Left.Build(context);
            // A null operand makes the whole expression null. The right side is not built when the
            // left is null, so doBuild only ever receives two non-null operands.
            if (left == null) return null;
            IDQExpression right = Right.Build(context);
            if (right == null) return null;
            return doBuild(left, right);
        }

        #endregion

        protected abstract IDQExpression
            doBuild(IDQExpression left, IDQExpression right);
    }
}
