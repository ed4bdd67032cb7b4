/*
 * A subtraction node: BinExprBase evaluates both operands, and doCompute converts each with
 * TypeMarshal.AsNumber and subtracts the right from the left.
 */
#nullable disable
namespace Rallevex.EnterpriseServices.SimpleScript {
    internal sealed class SubExpr : BinExprBase {
        public SubExpr(IExpression left, IExpression right) : base(left, right, 2, " - ") {
        }

        protected override object doCompute(object lval, object rval) {
            return TypeMarshal.AsNumber(lval) - TypeMarshal.AsNumber(rval);
        }
    }
}
