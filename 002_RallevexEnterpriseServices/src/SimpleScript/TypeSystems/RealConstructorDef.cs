/*
 * Exposes a reflected constructor as a callable script method: it computes the argument values
 * from the call expression, invokes the constructor and returns the new object.
 */
using System.Reflection;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SimpleScript.TypeSystems {
    internal sealed class RealConstructorDef : MethodDef {
        private readonly ConstructorInfo mCtor;

        public RealConstructorDef(ConstructorInfo method) : base(method) {
            mCtor = method;
        }

        public override object Invoke(Runner runner, FunctionCallExpr function) {
            try {
                return mCtor.Invoke(ComputeArgs(runner, function));
            }
            catch (TargetInvocationException e) {
                // Rethrows the exception raised inside the constructor itself instead of the
                // reflection wrapper.
                throw e.InnerException;
            }
        }
    }
}
