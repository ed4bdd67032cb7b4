/*
 * Adds both operands as numbers via TypeMarshal.AsNumber, so + here is numeric addition only,
 * binding at PRIORTY_NORMAL.
 */
namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class PlusExpr : BinExprBase
    {
        public PlusExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_NORMAL, " + ")
        { }

        protected override object doCompute(object lval, object rval)
        {
            return TypeMarshal.AsNumber(lval) + TypeMarshal.AsNumber(rval);
        }
    }
}
