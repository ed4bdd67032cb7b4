namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Equality where null equals only null, numbers are compared by value and other values by Equals.
    /// </summary>
    internal sealed class EqualExpr : BinExprBase
    {
        public EqualExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_LOW, " == ")
        { }

        protected override object doCompute(object lval, object rval)
        {
            if (lval == null)
            {
                return rval == null;
            }
            else if (rval == null)
            {
                return false;
            }
            else
            {
                decimal l, r;
                return TypeMarshal.TryAsNumber(lval, out l) && TypeMarshal.TryAsNumber(rval, out r) ? l == r : lval.Equals(rval);
            }
        }
    }
}
