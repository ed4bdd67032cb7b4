/*
 * Divides the two operands as numbers, binding as tightly as multiplication. A zero divisor's
 * DivideByZeroException becomes a script ExecutionException with the DivideByZero code.
 */
using System;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class DivExpr : BinExprBase
    {
        public DivExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_HIGH, " / ")
        { }

        protected override object doCompute(object lval, object rval)
        {
            try
            {
                return TypeMarshal.AsNumber(lval) / TypeMarshal.AsNumber(rval);
            }
            catch (DivideByZeroException)
            {
                throw new ExecutionException(ErrorCode.DivideByZero, "被零除");
            }
        }
    }
}
