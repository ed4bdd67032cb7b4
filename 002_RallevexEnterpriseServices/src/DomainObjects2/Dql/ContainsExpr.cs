/*
 * DQL contains test that builds into a like condition, taking its priority from the Like entry of
 * the priority table.
 */
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
    internal class ContainsExpr : AndParamBinExpr
    {
        private readonly bool mNot;

        public ContainsExpr(IExpression left, IExpression right, bool not)
            : base(left, right, BinExprBase.Priorties[(int) Operator.Like])
        {
            mNot = not;
        }

        public bool Not
        {
            get { return mNot; }
        }

        protected override IDQExpression doBuild(IDQExpression left, IDQExpression right)
        {
            return new DQLikeCondition(left, GetPattern(right), Not, false);
        }

        private static string GetPattern(IDQExpression expression)
        {
            // The right operand must build to a value reference holding a string, or the casts
            // throw. The string becomes the pattern unchanged; no wildcards are added here.
            var valFunc = (DQValueRefExpression) expression;
            return ((string) valFunc.Value);
        }
    }
}
