using System;
using System.Reflection;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// Computes the call's argument at Position and converts it to the parameter's type. A ThisArg
    /// parameter is argument 0 and is passed the same way.
    /// </summary>
    internal sealed class PositionalArgMarshal : IArgMarshal
    {
        private readonly Type mType;

        public PositionalArgMarshal(ParameterInfo param, int position)
        {
            mType = param.ParameterType;
            Position = position;
        }

        public int Position { get; set; }

        public object PrepareArg(Runner runner, FunctionCallExpr function)
        {
            return TypeMarshal.ChangeType(function.Parameters[Position].Compute(runner), mType);
        }
    }
}
