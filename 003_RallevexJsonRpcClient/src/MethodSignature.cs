using System.Collections.Generic;

namespace Rallevex.JsonRpc.Client
{
    /// <summary>
    /// What the server's GetMethodSignature tells about a method: its result type string and a
    /// converter per argument.
    /// </summary>
    internal sealed class MethodSignature
    {
        private readonly string mReturnType;
        private readonly IList<IRpcType> mArgumentTypes;

        public MethodSignature(string returnType, IList<IRpcType> argumentTypes)
        {
            mReturnType = returnType;
            mArgumentTypes = argumentTypes;
        }

        public string ReturnType { get { return mReturnType; } }

        public IList<IRpcType> ArgumentTypes { get { return mArgumentTypes; } }
    }
}
