/*
 * Plugin hooks that write IL into a method being generated through System.Reflection.Emit. Every
 * hook shares one BMGenContext and adds code at init, before and after the body, in finally, per
 * exception type and for constructors.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace Rallevex.EnterpriseServices.BusinessInterfaces {
    public interface IBIPlugin {
        void EmitInit(ILGenerator ilgen, BMGenContext context);
        void EmitBeforeBody(ILGenerator ilgen, BMGenContext context);
        void EmitAfterBody(ILGenerator ilgen, BMGenContext context);
        void EmitFinally(ILGenerator ilgen, BMGenContext context);
        IEnumerable<Type> GetExceptionHandlers(BMGenContext context);
        Boolean EmitExceptionHandler(ILGenerator ilgen, BMGenContext context, Type type);
        void EmitDefaultConstructor(ILGenerator ilgen, BMGenContext context);
        /// <summary>
        /// Each signature is an array of parameter types, which is the form EmitConstructor takes
        /// as conSign.
        /// </summary>
        IEnumerable<Type[]> GetConstructors(BMGenContext context);
        void EmitConstructor(ILGenerator ilgen, BMGenContext context, Type[] conSign);
    }
}
