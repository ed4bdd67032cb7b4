/*
 * Builds a dictionary literal at run time from one flat array in which even slots hold keys and
 * odd slots hold their values; ToString prints the pairs back in literal form.
 */
using System.Collections;
using System.Text;

namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// {k: v, ...}: a new dictionary, built as Dictionary() and d[k] = v build it.
    /// </summary>
    internal sealed class DictionaryCreateExpr : IExpression
    {
        /// <summary>
        /// Keys and values alternate.
        /// </summary>
        private readonly IExpression[] mValues;

        public DictionaryCreateExpr(IExpression[] values)
        {
            mValues = values;
        }

        public object Compute(Runner runner)
        {
            IDictionary result = DictionaryMethods.Ctor0();
            // Steps by two: for {"a": 1, "b": 2}, mValues is ["a", 1, "b", 2], so i takes 0 and 2,
            // and each key is computed before its value.
            for (int i = 0; i < mValues.Length; i += 2)
            {
                DictionaryMethods.Index_Setter(result, mValues[i].Compute(runner), mValues[i + 1].Compute(runner));
            }
            return result;
        }

        public override string ToString()
        {
            var sb = new StringBuilder("{");
            for (int i = 0; i < mValues.Length; i += 2)
            {
                // The separator is written before every pair except the first.
                if (i > 0)
                    sb.Append(", ");
                sb.Append(mValues[i]).Append(": ").Append(mValues[i + 1]);
            }
            return sb.Append("}").ToString();
        }
    }
}
