/*
 * Models the difference between a start (left) and an end (right) date expression, measured in a
 * named date part. It reuses the two-operand storage of BinOPExpressionBase and emits SQL through
 * SqlExpression.DateDiff. Clone copies both operands, and the result type is reported as int.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2.DQuery
{
    [Serializable]
    public sealed class DQDateDiffFunction : BinOPExpressionBase, IDQExpression
    {
        private readonly string mDatePart;

        public string DatePart
        {
            get
            {
                return mDatePart;
            }
        }

        public DQDateDiffFunction(IDQExpression start, IDQExpression end, string datePart)
            : base(start, end)
        {
            mDatePart = datePart;
        }

        public ISqlDom Build(JoinManager joinMan)
        {
            // Start is built before end, and the date-part string is passed through unchanged,
            // e.g. "day" when DQExpression.DateDiff is called with its default.
            return SqlExpression.DateDiff(mLeft.Build(joinMan), mRight.Build(joinMan), mDatePart);
        }

        public object Clone()
        {
            return new DQDateDiffFunction((IDQExpression)mLeft.Clone(), (IDQExpression)mRight.Clone(), mDatePart);
        }

        public void Accept(IDQueryDomVisitor visitor)
        {
            visitor.VisitDQDateDiffFunction(this);
        }

        public Type ExpressionType
        {
            get
            {
                return typeof(int);
            }
        }
    }
}
