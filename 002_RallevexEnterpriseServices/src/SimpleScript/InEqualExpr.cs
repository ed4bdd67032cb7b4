namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Inequality, the negation of EqualExpr: null differs from every non-null value, and other
    /// values differ when their values as numbers, or else Equals, say so.
    /// </summary>
    internal sealed class InEqualExpr : BinExprBase
    {
        public InEqualExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_LOW, " != ")
        { }

        protected override object doCompute(object lval, object rval)
        {
            if (lval == null)
            {
                return rval != null;
            }
            else if (rval == null)
            {
                return true;
            }
            else
            {
                decimal l, r;
                return TypeMarshal.TryAsNumber(lval, out l) && TypeMarshal.TryAsNumber(rval, out r) ? l != r : !lval.Equals(rval);
            }
        }
    }
}
