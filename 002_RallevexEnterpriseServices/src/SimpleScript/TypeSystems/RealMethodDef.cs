/*
 * Calls a reflected method on a receiver: the call's first parameter is evaluated as the target
 * object, and the remaining parameters become the arguments.
 */
using System.Reflection;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SimpleScript.TypeSystems {
    internal sealed class RealMethodDef : MethodDef {
        /// <summary>
        /// Shifts each argument marshal's Position by one, so the method's first argument reads
        /// call parameter 1 and parameter 0 stays the receiver.
        /// </summary>
        public RealMethodDef(MethodBase method) : base(method) {
            foreach (var m in mArgMarshals) {
                m.Position += 1;
            }
        }

        public override object Invoke(Runner runner, FunctionCallExpr function) {
            // The receiver must be present, so a call needs at least one parameter.
            PCheck.Assert(function.Parameters.Length > 0);
            object obj = function.Parameters[0].Compute(runner);

            try {
                return Method.Invoke(obj, ComputeArgs(runner, function));
            }
            catch (TargetInvocationException e) {
                // Rethrows the exception raised by the invoked method itself instead of the
                // reflection wrapper.
                throw e.InnerException;
            }
        }
    }
}
