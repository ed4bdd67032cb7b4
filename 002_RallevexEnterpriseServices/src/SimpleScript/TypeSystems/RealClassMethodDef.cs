using System.Reflection;

namespace Rallevex.EnterpriseServices.SimpleScript.TypeSystems {
    /// <summary>
    /// A static .NET method or static property accessor, called without a receiver.
    /// </summary>
    internal sealed class RealClassMethodDef : MethodDef {
        public RealClassMethodDef(MethodInfo method) : base(method) {
        }

        public override object Invoke(Runner runner, FunctionCallExpr function) {
            return Method.Invoke(null, ComputeArgs(runner, function));
        }
    }
}
