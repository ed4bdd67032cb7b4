/*
 * Handles rpc calls to a static method; it only forwards the MethodInfo to the reflection base
 * class and adds no behaviour of its own.
 */
using Rallevex.Json;
using Rallevex.Utils.Reflection;
using Rallevex.Utils.Collections;
using System.Reflection;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    internal sealed class StaticMethodRpcHandler : ReflectionMethodRpcHandlerBase
    {
        public StaticMethodRpcHandler(MethodInfo method)
            : base(method)
        {

        }
    }
}
