/*
 * Compares with <. Only the left operand picks the mode: a DateTime there means a date comparison,
 * and anything else means a number comparison of both sides.
 */
using System;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class LessThanExpr : BinExprBase
    {
        public LessThanExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_LOW, " < ")
        { }

        protected override object doCompute(object lval, object rval)
        {
            if (lval is DateTime)
            {
                return TypeMarshal.AsDateTime(lval) < TypeMarshal.AsDateTime(rval);
            }
            else
                return TypeMarshal.AsNumber(lval) < TypeMarshal.AsNumber(rval);
        }
    }
}
