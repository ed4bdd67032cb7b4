using System.Collections;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A node with one operand (group, negative, not); the operand is listed for callers that walk
    /// the tree.
    /// </summary>
    internal abstract class UnaryExprBase : IEnumerable<IExpression>
    {
        private readonly IExpression mExpr;

        protected UnaryExprBase(IExpression expr)
        {
            mExpr = expr;
        }

        public IExpression Expr
        {
            get { return mExpr; }
        }

        public IEnumerator<IExpression> GetEnumerator()
        {
            yield return Expr;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
