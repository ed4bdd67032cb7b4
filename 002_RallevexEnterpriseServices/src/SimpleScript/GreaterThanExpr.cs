/*
 * Compares with >. A DateTime left operand makes both sides dates; otherwise both are numbers, so
 * 5 > d, with d a date, takes the number path.
 */
using System;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class GreaterThanExpr : BinExprBase
    {
        public GreaterThanExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_LOW, " > ")
        { }

        protected override object doCompute(object lval, object rval)
        {
            if (lval is DateTime)
            {
                return TypeMarshal.AsDateTime(lval) > TypeMarshal.AsDateTime(rval);
            }
            else
                return TypeMarshal.AsNumber(lval) > TypeMarshal.AsNumber(rval);
        }
    }
}
