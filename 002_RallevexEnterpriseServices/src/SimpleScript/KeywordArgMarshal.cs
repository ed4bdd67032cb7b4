/*
 * Fills one parameter with a dictionary of the call's keyword arguments, keyed by keyword and
 * holding computed values. The accepted keywords are read from the parameter's attribute once,
 * when the marshal is built.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Passes the call's keyword arguments, computed, as one dictionary; only the keywords named by
    /// the parameter's KeywordParameterAttribute are accepted.
    /// </summary>
    internal sealed class KeywordArgMarshal : IArgMarshal
    {
        private readonly string[] mKeywords;

        public KeywordArgMarshal(ParameterInfo param)
        {
            mKeywords = KeywordParameterAttribute.GetAttr(param).GetKeywords();
        }

        public int Position { get; set; }

        public object PrepareArg(Runner runner, FunctionCallExpr function)
        {
            IDictionary<string, object> result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, IExpression> kvp in function.KeywordParameters)
            {
                // An unknown keyword stops the call with ErrorCode.FunctionError, even if keywords
                // checked before it were already computed. With accepted keywords ["sep"], a call
                // with keyword sep gives {"sep": value}, and one with keyword end throws.
                if (Array.IndexOf(mKeywords, kvp.Key) < 0)
                {
                    throw new ExecutionException(ErrorCode.FunctionError, "'" + function.Name + "'不支持参数'" + kvp.Key + "'。");
                }
                result[kvp.Key] = kvp.Value.Compute(runner);
            }
            return result;
        }
    }
}
