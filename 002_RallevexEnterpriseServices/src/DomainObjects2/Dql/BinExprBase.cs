/*
 * Shared state for binary DQL expression nodes: two operands and a priority, plus a priority table
 * indexed by the integer value of an operator.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
    internal abstract class BinExprBase
    {
        private const sbyte PRIORTY_INVALID = -1;

        /// <summary>
        /// Entries equal to PRIORTY_INVALID mark operator positions that have no binary priority.
        /// ContainsExpr, for example, reads its priority from the Like position.
        /// </summary>
        public static readonly sbyte[] Priorties =
            {
                7,
                7,
                6,
                6,
                6,
                6,
                5,
                5,
                4,
                4,
                11,
                12,
                11, // Not: ties with And stay outside, so "not a and b" is "(not a) and b"
                PRIORTY_INVALID,
                PRIORTY_INVALID,
                10,
                10,
                10,
                PRIORTY_INVALID,
                10
            };

        private readonly IExpression mLeft;
        private readonly int mPriority;
        private IExpression mRight;

        protected BinExprBase(IExpression left, IExpression right, int priority)
        {
            mLeft = left;
            mRight = right;
            mPriority = priority;
        }

        public IExpression Left
        {
            get { return mLeft; }
        }

        public IExpression Right
        {
            get { return mRight; }
            // Right is settable while Left is fixed, so a new right operand can be swapped in
            // after the node exists.
            set { mRight = value; }
        }

        public int Priority
        {
            get { return mPriority; }
        }
    }
}
