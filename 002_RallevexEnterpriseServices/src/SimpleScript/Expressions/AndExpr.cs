namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// Logical and; the right operand is computed only when the left one is true.
    /// </summary>
    internal sealed class AndExpr : BinExprBase
    {
        public AndExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_AND, " and ")
        { }

        public override object Compute(Runner runner)
        {
            return TypeMarshal.AsBool(Left.Compute(runner)) && TypeMarshal.AsBool(Right.Compute(runner));
        }

        protected override object doCompute(object lval, object rval)
        {
            return TypeMarshal.AsBool(lval) && TypeMarshal.AsBool(rval);
        }
    }
}
