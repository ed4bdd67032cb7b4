using System.Reflection;

namespace Rallevex.EnterpriseServices.SimpleScript.TypeSystems {
    /// <summary>
    /// A static method of a built-in table (BuiltinFunction, ListMethods...), where a method of a
    /// value takes the value as its ThisArg argument 0; also a static .NET method or static property
    /// accessor. Called without a receiver.
    /// </summary>
    internal sealed class InternalMethodDef : MethodDef {
        public InternalMethodDef(MethodInfo method) : base(method) {
        }

        public override object Invoke(Runner runner, FunctionCallExpr function) {
            try {
                return Method.Invoke(null, ComputeArgs(runner, function));
            }
            catch (TargetInvocationException e) {
                throw e.InnerException;
            }
        }
    }
}
