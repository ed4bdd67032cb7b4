/*
 * Decides whether a type accepts null. This is true for classes (including arrays and string),
 * interfaces, void, and types ReflectionUtil reports as nullable.
 */
using System;
using Rallevex.Json;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc {
    internal static class RpcTypeContractHelper {
        public static bool IsNullable(Type type) {
            return type.IsClass || type.IsInterface || type == typeof(void) || ReflectionUtil.IsNullableType(type);
        }
    }
}
