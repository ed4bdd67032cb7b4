/*
 * Wraps a fixed value as an expression node: Compute ignores the runner and returns the value
 * given to the constructor, and ToString delegates to that value.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    internal sealed class ValueRef : IExpression
    {
        public ValueRef(object val)
        {
            mValue = val;
        }
        public object Value
        {
            get { return mValue; }
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        #region IExpression Members

        public object Compute(Runner runner)
        {
            return Value;
        }

        #endregion

        readonly object mValue;
    }
}
