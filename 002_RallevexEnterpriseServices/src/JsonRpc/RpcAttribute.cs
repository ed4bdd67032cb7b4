/*
 * Marks classes or methods exposed over JSON-RPC and carries RpcFlags for them. IsRpcMethod
 * reports whether a method carries the attribute, with inherited lookup through EIsDefined. For
 * marked methods it then runs usage checks: the method must be public and static, and no parameter
 * may be ref/out or have a default value. These checks are compiled in only where DEBUG is
 * defined.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = false)]
    public sealed class RpcAttribute : Attribute
    {
        private readonly RpcFlags mFlags;

        public RpcAttribute(RpcFlags flags = RpcFlags.Default)
        {
            mFlags = flags;
        }

        public RpcFlags Flags
        {
            get {
                return mFlags;
            }
        }

        public static bool IsRpcMethod(MethodInfo method)
        {
            var ret = method.EIsDefined<RpcAttribute>(true);

            if (ret) {
                CheckMisUseRpcAttribute(method);
            }

            return ret;
        }

        /// <summary>
        /// Conditional("DEBUG") drops the call in IsRpcMethod when DEBUG is not defined, so those
        /// builds skip all usage checks.
        /// </summary>
        [Conditional("DEBUG")]
        private static void CheckMisUseRpcAttribute(MethodInfo method)
        {
            PCheck.Assert(method.IsPublic, "Rpc method {0} should be public", FormatMethodName(method));
            PCheck.Assert(method.IsStatic, "Rpc method {0} should be static", FormatMethodName(method));
            CheckArguments(method);
        }

        private static void CheckArguments(MethodInfo method)
        {
            // Each parameter is checked for ref/out first, then for a default value.
            foreach (ParameterInfo parameter in method.GetParameters()) {
                CheckRefOrOut(parameter);
                CheckDefaultValue(parameter);
            }
        }

        private static void CheckDefaultValue(ParameterInfo parameter)
        {
            PCheck.IsFalse(HasDefaultValue(parameter), "Rpc method {0} should not have default argument", FormatMethodName(parameter));
        }

        private static bool HasDefaultValue(ParameterInfo parameter)
        {
            // Reflection gives DBNull.Value as RawDefaultValue for a parameter with no default, so
            // any other value means one is declared.
            return parameter.RawDefaultValue != DBNull.Value;
        }

        private static void CheckRefOrOut(ParameterInfo parameter)
        {
            PCheck.IsFalse(IsRefOrOutArgument(parameter), "Rpc method {0} should not have ref or out argument", FormatMethodName(parameter));
        }

        private static bool IsRefOrOutArgument(ParameterInfo parameter)
        {
            // ref and out parameters both have a by-ref ParameterType.
            return parameter.ParameterType.IsByRef;
        }

        private static string FormatMethodName(ParameterInfo parameter)
        {
            // The parameters come from MethodInfo.GetParameters, so Member is that method.
            return FormatMethodName((MethodInfo)parameter.Member);
        }

        private static string FormatMethodName(MethodInfo method)
        {
            // E.g. method Run declared on Foo.Bar.Jobs gives "Foo.Bar.Jobs.Run".
            return method.DeclaringType.FullName + "." + method.Name;
        }
    }
}
