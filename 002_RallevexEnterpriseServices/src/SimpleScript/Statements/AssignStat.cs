/*
 * Assignment statement: passes the right-hand expression itself, not its value, to the left
 * value's Assign, so the target decides when and how it is computed.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    internal sealed class AssignStat : IStatement
    {
        private readonly ILeftValue mLVar;
        private readonly IExpression mRExpr;

        public AssignStat(ILeftValue lvar, IExpression rexpr)
        {
            mLVar = lvar;
            mRExpr = rexpr;
        }

        public ILeftValue LVar
        {
            get { return mLVar; }
        }

        public IExpression RExpr
        {
            get { return mRExpr; }
        }

        public void Execute(Runner runner)
        {
            LVar.Assign(runner, RExpr);
        }
    }
}
