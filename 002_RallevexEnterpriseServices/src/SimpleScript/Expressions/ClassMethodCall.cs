/*
 * Calls a class method bound while parsing, so no lookup by name happens at run time; the
 * MethodDef reads and computes the arguments from this call.
 */
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// Type.name(args), a class method resolved while parsing.
    /// </summary>
    internal sealed class ClassMethodCall : FunctionCallExpr
    {
        private readonly MethodDef mMethod;

        public ClassMethodCall(MethodDef method, IExpression[] args)
            : base(method.Method.Name, args, CollectionUtil.GetNullDictionary<string, IExpression>())
        {
            mMethod = method;
        }

        public override object Compute(Runner runner)
        {
            // The method's result goes through TypeMarshal.Normalize before the script sees it.
            return TypeMarshal.Normalize(mMethod.Invoke(runner, this));
        }
    }
}
