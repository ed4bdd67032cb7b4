/*
 * Runs an expression for its side effects, such as a method call, and discards the computed value.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Statements
{
    internal sealed class ExpressionStat : IStatement
    {
        private readonly IExpression mExpr;

        public ExpressionStat(IExpression expr)
        {
            mExpr = expr;
        }

        public IExpression Expr
        {
            get { return mExpr; }
        }

        public void Execute(Runner runner)
        {
            Expr.Compute(runner);
        }
    }
}
