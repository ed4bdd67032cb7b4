/*
 * Unary minus: computes the inner expression, converts it with TypeMarshal.AsNumber and negates
 * it. ToString adds a leading minus sign.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class Negative : UnaryExprBase, IExpression
    {
        public Negative(IExpression expr)
            : base(expr)
        { }
        
        public override string ToString()
        {
            return "-" + Expr;
        }

        public object Compute(Runner runner)
        {
            return - TypeMarshal.AsNumber(Expr.Compute(runner));
        }
    }
}
