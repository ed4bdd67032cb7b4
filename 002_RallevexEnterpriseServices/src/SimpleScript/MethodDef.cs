using System;
using System.Reflection;
using Rallevex.EnterpriseServices.SimpleScript.TypeSystems;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// A method a script can call: a built-in table method, or a .NET method, static method or
    /// constructor reached by reflection. Each parameter gets an argument marshal; a parameter with
    /// an ArgMarshalAttributeBase attribute makes its own, the others take the call's arguments in
    /// order.
    /// </summary>
    internal abstract class MethodDef
    {
        private readonly MethodBase mMethod;
        private readonly int mArgCounts;
        protected readonly IArgMarshal[] mArgMarshals;

        /// <summary>
        /// A missing accessor (a property without a public getter) is an ArgumentNullException,
        /// which TypeDef.Create skips like its other ArgumentExceptions.
        /// </summary>
        protected MethodDef(MethodBase method)
        {
            if (method == null)
            {
                throw new ArgumentNullException("method");
            }
            mMethod = method;
            ParameterInfo[] parameters = method.GetParameters();
            mArgMarshals = new IArgMarshal[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                var attr = (ArgMarshalAttributeBase)Attribute.GetCustomAttribute(parameters[i], typeof(ArgMarshalAttributeBase));
                if (attr != null)
                {
                    mArgMarshals[i] = attr.Create(parameters[i]);
                }
                else
                {
                    mArgMarshals[i] = new PositionalArgMarshal(parameters[i], mArgCounts++);
                }
            }
        }

        public MethodBase Method
        {
            get { return mMethod; }
        }

        /// <summary>
        /// Number of positional arguments, a ThisArg parameter included.
        /// </summary>
        public int ArgCounts
        {
            get { return mArgCounts; }
        }

        /// <summary>
        /// A .NET instance method also takes its receiver as argument 0 of the call.
        /// </summary>
        protected object[] ComputeArgs(Runner runner, FunctionCallExpr function)
        {
            int receiver = Method.IsStatic || Method.IsConstructor ? 0 : 1;
            if (function.Parameters.Length != ArgCounts + receiver)
            {
                throw new ExecutionException(ErrorCode.MisParameterCount, "'" + function.Name + "'期望" + ArgCounts
                    + "个参数，实际" + (function.Parameters.Length - receiver) + "个参数。");
            }

            object[] result = new object[mArgMarshals.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = mArgMarshals[i].PrepareArg(runner, function);
            }
            return result;
        }

        public abstract object Invoke(Runner runner, FunctionCallExpr function);

        public static MethodDef InternalMethod(MethodInfo method)
        {
            return new InternalMethodDef(method);
        }

        public static MethodDef RealMethod(MethodInfo method)
        {
            return new RealMethodDef(method);
        }

        public static MethodDef RealClassMethod(MethodInfo method)
        {
            return new InternalMethodDef(method);
        }

        public static MethodDef RealConstructor(ConstructorInfo ctor)
        {
            return new RealConstructorDef(ctor);
        }
    }
}
