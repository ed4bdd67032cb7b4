/*
 * Holds the two operands that binary expressions share, and forwards join resolution to both of
 * them, left before right.
 */
using System;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    /// <summary>
    /// Base of the expressions with two operands; joins are resolved on both.
    /// </summary>
    [Serializable]
    public abstract class BinOPExpressionBase
    {
        protected readonly IDQExpression mLeft;
        protected readonly IDQExpression mRight;

        protected BinOPExpressionBase(IDQExpression left, IDQExpression right)
        {
            mLeft = left;
            mRight = right;
        }

        public IDQExpression Left
        {
            get { return mLeft; }
        }

        public IDQExpression Right
        {
            get { return mRight; }
        }

        /// <summary>
        /// The constructor stores the operands unchecked, so both must be non-null before this is
        /// called.
        /// </summary>
        public void ResolveJoin(JoinManager joinMan)
        {
            mLeft.ResolveJoin(joinMan);
            mRight.ResolveJoin(joinMan);
        }
    }
}
