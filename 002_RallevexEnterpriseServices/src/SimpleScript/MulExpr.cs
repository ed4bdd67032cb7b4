/*
 * Multiplies both operands after converting each with TypeMarshal.AsNumber, binding at
 * PRIORTY_HIGH like division.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class MulExpr : BinExprBase
    {
        public MulExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_HIGH, " * ")
        { }

        protected override object doCompute(object lval, object rval)
        {
            return TypeMarshal.AsNumber(lval) * TypeMarshal.AsNumber(rval);
        }
    }
}
