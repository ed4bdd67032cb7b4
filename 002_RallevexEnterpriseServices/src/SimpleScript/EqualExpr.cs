namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Equality where null equals only null and other values are compared by hash code.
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
                // Values are considered equal when their hash codes match, so distinct values
                // whose hashes collide also compare equal.
                return lval.GetHashCode() == rval.GetHashCode();
            }
        }
    }
}
