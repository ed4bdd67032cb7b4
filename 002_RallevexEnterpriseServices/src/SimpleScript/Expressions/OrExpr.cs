namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// Logical or; the right operand is computed only when the left one is false.
    /// </summary>
    internal sealed class OrExpr : BinExprBase
    {
        public OrExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_OR, " or ")
        { }

        public override object Compute(Runner runner)
        {
            return TypeMarshal.AsBool(Left.Compute(runner)) || TypeMarshal.AsBool(Right.Compute(runner));
        }

        protected override object doCompute(object lval, object rval)
        {
            return TypeMarshal.AsBool(lval) || TypeMarshal.AsBool(rval);
        }
    }
}
