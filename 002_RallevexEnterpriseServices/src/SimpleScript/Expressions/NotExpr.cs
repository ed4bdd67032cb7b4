/*
 * Computes the operand, converts it with TypeMarshal.AsBool and returns the negation; ToString
 * prints it back as "not" followed by the operand.
 */
namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// Logical not of its operand.
    /// </summary>
    internal sealed class NotExpr : UnaryExprBase, IExpression
    {
        public NotExpr(IExpression expr)
            : base(expr)
        { }

        public override string ToString()
        {
            return "not " + Expr;
        }

        public object Compute(Runner runner)
        {
            return !TypeMarshal.AsBool(Expr.Compute(runner));
        }
    }
}
