/*
 * Builds a list literal as an ArrayList, computing each item expression in source order; ToString
 * prints the item expressions comma-separated inside brackets.
 */
using System.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// [a, b, ...]: a new list of the computed items.
    /// </summary>
    internal sealed class ListCreateExpr : IExpression
    {
        private readonly IExpression[] mValues;

        public ListCreateExpr(IExpression[] values)
        {
            mValues = values;
        }

        public object Compute(Runner runner)
        {
            // Capacity is preset to the item count, since exactly that many items are added.
            var result = new ArrayList(mValues.Length);
            foreach (IExpression e in mValues)
            {
                result.Add(e.Compute(runner));
            }
            return result;
        }

        public override string ToString()
        {
            return "[" + string.Join(", ", (object[])mValues) + "]";
        }
    }
}
