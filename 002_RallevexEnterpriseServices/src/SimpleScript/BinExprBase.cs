using System.Collections;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A binary operator node. As in Dql, the parser builds the tree left to right and moves a
    /// tighter operator into the Right child of a looser one, so Right is settable.
    /// Both operands are computed before doCompute; the children are listed for callers that walk
    /// the tree.
    /// </summary>
    internal abstract class BinExprBase : IExpression, IEnumerable<IExpression>
    {
        private readonly IExpression mLeft;
        private IExpression mRight;
        private readonly int mPriority;
        private readonly string mOpText;

        protected BinExprBase(IExpression left, IExpression right, int priority, string opText)
        {
            mLeft = left;
            mRight = right;
            mPriority = priority;
            mOpText = opText;
        }

        public IExpression Left
        {
            get { return mLeft; }
        }

        public IExpression Right
        {
            get { return mRight; }
            set { mRight = value; }
        }

        public int Priority
        {
            get { return mPriority; }
        }

        protected abstract object doCompute(object lval, object rval);

        public virtual object Compute(Runner runner)
        {
            return doCompute(Left.Compute(runner), Right.Compute(runner));
        }

        public override string ToString()
        {
            return Left + mOpText + Right;
        }

        public IEnumerator<IExpression> GetEnumerator()
        {
            yield return Left;
            yield return Right;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
