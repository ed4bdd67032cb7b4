using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript.Expressions
{
    /// <summary>
    /// Type(args): a new object through the constructor chosen by argument count while parsing.
    /// </summary>
    internal sealed class CreateObjectExpr : FunctionCallExpr
    {
        private readonly MethodDef mCtor;

        public CreateObjectExpr(MethodDef ctor, IExpression[] args)
            : base(ctor.Method.Name, args, CollectionUtil.GetNullDictionary<string, IExpression>())
        {
            mCtor = ctor;
        }

        public override object Compute(Runner runner)
        {
            return mCtor.Invoke(runner, this);
        }
    }
}
