/*
 * Compares with >=. Only the left operand's type picks the mode: a DateTime on the left compares
 * both sides as dates, and anything else compares both sides as numbers.
 */
using System;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class GreaterOrEqualExpr : BinExprBase
    {
        public GreaterOrEqualExpr(IExpression left, IExpression right)
            : base(left, right, Expr.PRIORTY_LOW, " >= ")
        { }

        protected override object doCompute(object lval, object rval)
        {
            if (lval is DateTime)
            {
                return TypeMarshal.AsDateTime(lval) >= TypeMarshal.AsDateTime(rval);
            }
            else
                return TypeMarshal.AsNumber(lval) >= TypeMarshal.AsNumber(rval);
        }
    }
}
