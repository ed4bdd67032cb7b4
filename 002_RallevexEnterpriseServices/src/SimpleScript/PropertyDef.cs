using System.Collections.Generic;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A property of a script type: a getter and an optional setter. The values the accessors take
    /// (the object, an index, the new value) are passed as the arguments of a call.
    /// </summary>
    internal sealed class PropertyDef
    {
        private readonly string mOwnerName;
        private readonly string mName;
        private readonly MethodDef mGetter;
        private readonly MethodDef mSetter;

        public PropertyDef(string ownerName, string name, MethodDef getter, MethodDef setter)
        {
            mOwnerName = ownerName;
            mName = name;
            mGetter = getter;
            mSetter = setter;
        }

        public string Name
        {
            get { return mName; }
        }

        public object GetValue(Runner runner, params object[] args)
        {
            return mGetter.Invoke(runner, ToCall(args));
        }

        public void SetValue(Runner runner, params object[] args)
        {
            if (mSetter == null)
            {
                throw new ExecutionException(ErrorCode.FunctionError, "'" + mOwnerName + "." + mName + "'是只读属性。");
            }
            mSetter.Invoke(runner, ToCall(args));
        }

        private FunctionCallExpr ToCall(object[] args)
        {
            var parameters = new IExpression[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                parameters[i] = new ValueRef(args[i]);
            }
            return new FunctionCallExpr(mOwnerName + "." + mName, parameters, CollectionUtil.GetNullDictionary<string, IExpression>());
        }

        public override string ToString()
        {
            return mOwnerName + "." + mName;
        }
    }
}
