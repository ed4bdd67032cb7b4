/*
 * A strategy that emits the parts of a generated method: setup, code after the body, exception
 * handlers, finally, and constructors. GetExceptionHandlers and GetConstructors list the types and
 * signatures that the matching Emit methods take.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.BusinessInterfaces.DmoTransactionPlugins {
    interface IStrategy {
        void EmitInit();
        void EmitAfterBody();
        IEnumerable<Type> GetExceptionHandlers();
        void EmitExceptionHandler(Type type);
        void EmitFinally();
        IEnumerable<Type[]> GetConstructors();
        void EmitConstructor(Type[] conSign);
    }
}
