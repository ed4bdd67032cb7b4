/*
 * JSON-RPC data object holding a method's return type name and argument type names.
 */
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    [RpcObject]
    internal sealed class MethodSignature
    {
        private readonly string mReturnType;
        private readonly List<string> mArguments;

        /// <summary>
        /// Parameterless constructor leaves ReturnType null and Arguments an empty list.
        /// </summary>
        private MethodSignature()
        {
            mArguments = new List<string>(0);
        }

        [JsonConstructor]
        public MethodSignature(string returnType, List<string> arguments)
        {
            // A null argument list is rejected; the list is stored and exposed as given, so
            // callers share it.
            Rallevex.Utils.PCheck.IsNotNullA(arguments, "arguments");
            mReturnType = returnType;
            mArguments = arguments;
        }

        public string ReturnType
        {
            get {
                return mReturnType;
            }
        }

        public List<string> Arguments
        {
            get {
                return mArguments;
            }
        }
    }
}
