/*
 * Small static helpers. ToJson and FromJson look up the rpc type string through the client's
 * Parse, which caches converters, and the Is methods compare runtime types.
 */
using System;
using System.Collections.Generic;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client
{
    internal static class Helper
    {
        public static void ToJson(JsonRpcClient client, string rpcType, JsonWriter writer, object val)
        {
            client.Parse(rpcType).ToJson(writer, val);
        }

        public static object FromJson(JsonRpcClient client, string rpcType, ForwardReader reader)
        {
            return client.Parse(rpcType).FromJson(reader);
        }

        public static bool IsManyList(Type type)
        {
            return type == typeof(ManyList);
        }

        public static bool IsRpcObject(Type type)
        {
            return type == typeof(RpcObject);
        }

        /// <summary>
        /// The list and dict types that "[x]" and "{str:x}" parse to.
        /// </summary>
        public static bool IsListOrDict(Type type)
        {
            // Non-generic types return false here, before GetGenericTypeDefinition runs, because
            // that call throws on them.
            if (!type.IsGenericType)
            {
                return false;
            }
            var def = type.GetGenericTypeDefinition();
            // Only the open definitions are compared, so List<int> and Dictionary<int, string>
            // both count whatever their type arguments are.
            return def == typeof(List<>) || def == typeof(Dictionary<,>);
        }
    }
}
