/*
 * Compares with <=. A DateTime left operand converts both sides to dates, and any other left
 * operand converts both sides to numbers, whatever the right operand's type.
 */
using System;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class LessOrEqualExpr : BinExprBase
    {
        public LessOrEqualExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_LOW, " <= ")
        { }

        protected override object doCompute(object lval, object rval)
        {
            if (lval is DateTime)
            {
                return TypeMarshal.AsDateTime(lval) <= TypeMarshal.AsDateTime(rval);
            }
            else
                return TypeMarshal.AsNumber(lval) <= TypeMarshal.AsNumber(rval);
        }
    }
}
