/*
 * Represents a parenthesised expression. Computing it computes the inner expression, and ToString
 * restores the parentheses so printed expressions keep their grouping.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class GroupExpr : UnaryExprBase, IExpression
    {
        public GroupExpr(IExpression expr)
            : base(expr)
        { }
        
        public override string ToString()
        {
            return "(" + Expr + ")";
        }
        
        public object Compute(Runner runner)
        {
            return Expr.Compute(runner);
        }
    }
}
