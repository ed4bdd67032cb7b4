/*
 * Resolves and runs a call by name and carries the call's argument expressions to whichever method
 * is invoked. Builtins are gathered once, by reflection over BuiltinFunction's public static
 * methods that carry a FunctionAttribute. At run time a function defined in the Runner is tried
 * before the builtin table, so a script definition hides a builtin of the same name. Arguments are
 * not computed here; the chosen function or MethodDef computes them from Parameters and
 * KeywordParameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A call by name: a function defined by the script ("def") first, else a BuiltinFunction
    /// method under its Function name. Method calls, class method calls and object creation derive
    /// from it, so a method receives every kind of call the same way.
    /// </summary>
    internal class FunctionCallExpr : IExpression, IEnumerable<IExpression>
    {
        /// <summary>
        /// Filled when the class is first used; every call shares it and only reads it afterwards.
        /// </summary>
        private static readonly IDictionary<string, MethodDef> sBuiltins = LoadBuiltins();

        private readonly string mName;
        private readonly IExpression[] mParameters;
        private readonly IDictionary<string, IExpression> mKeywordParameters;

        public FunctionCallExpr(string name, IExpression[] parameters, IDictionary<string, IExpression> keywords)
        {
            mName = name;
            mParameters = parameters;
            mKeywordParameters = keywords;
        }

        private static IDictionary<string, MethodDef> LoadBuiltins()
        {
            var result = new Dictionary<string, MethodDef>();
            foreach (MethodInfo method in typeof(BuiltinFunction).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                var attr = (FunctionAttribute)Attribute.GetCustomAttribute(method, typeof(FunctionAttribute));
                if (attr != null)
                {
                    // Dictionary.Add throws when two methods use the same name, so builtin names
                    // must be unique.
                    result.Add(attr.Name, MethodDef.InternalMethod(method));
                }
            }
            return result;
        }

        public string Name
        {
            get { return mName; }
        }

        public IExpression[] Parameters
        {
            get { return mParameters; }
        }

        public IDictionary<string, IExpression> KeywordParameters
        {
            get { return mKeywordParameters; }
        }

        public virtual object Compute(Runner runner)
        {
            CustomFunction function;
            if (runner.TryGetFunction(Name, out function))
            {
                return function.Invoke(runner, this);
            }

            MethodDef method;
            if (sBuiltins.TryGetValue(Name, out method))
            {
                // Only builtin results go through TypeMarshal.Normalize; a script function's
                // result is returned as it comes.
                return TypeMarshal.Normalize(method.Invoke(runner, this));
            }

            throw new ExecutionException(ErrorCode.FuncNotExists, "函数'" + Name + "'没有定义。");
        }

        public override string ToString()
        {
            return Name + "(" + string.Join(", ", (object[])Parameters) + ")";
        }

        /// <summary>
        /// Yields the positional argument expressions first and then the keyword argument
        /// expressions, giving one sequence of every argument expression.
        /// </summary>
        public IEnumerator<IExpression> GetEnumerator()
        {
            foreach (IExpression e in Parameters)
            {
                yield return e;
            }
            foreach (IExpression e in KeywordParameters.Values)
            {
                yield return e;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
