using System;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// obj.name(args): argument 0 is the receiver; the method is looked up on the receiver's script
    /// type at run time.
    /// </summary>
    internal sealed class MethodCallExpr : FunctionCallExpr
    {
        public MethodCallExpr(string name, IExpression[] args)
            : base(name, args, CollectionUtil.GetNullDictionary<string, IExpression>())
        { }

        /// <summary>
        /// The receiver is computed once and handed on as a value, so the method does not compute it
        /// again.
        /// </summary>
        public override object Compute(Runner runner)
        {
            object obj = Parameters[0].Compute(runner);
            var args = (IExpression[])Parameters.Clone();
            args[0] = new ValueRef(obj);
            MethodDef method = ParserTypeSystem.ResolveType(obj).GetMethod(Name);
            return TypeMarshal.Normalize(method.Invoke(runner, new FunctionCallExpr(Name, args, KeywordParameters)));
        }

        public override string ToString()
        {
            var args = new IExpression[Parameters.Length - 1];
            Array.Copy(Parameters, 1, args, 0, args.Length);
            return Parameters[0] + "." + Name + "(" + string.Join(", ", (object[])args) + ")";
        }
    }
}
