/*
 * Stands for the void return type; reading or writing a value through it always throws
 * NotSupportedException, so no JSON value maps to void.
 */
using Rallevex.Json;
using System;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    internal sealed class VoidRpcType : IRpcType
    {
        public Type Type
        {
            get { return typeof(void); }
        }

        public string TypeString
        {
            get { return "void"; }
        }

        public object FromJson(ForwardReader reader)
        {
            throw NewNotSupportedException(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            throw NewNotSupportedException(val);
        }

        private static NotSupportedException NewNotSupportedException(object val)
        {
            // The message includes the value that was read or passed, to show what was rejected.
            return new NotSupportedException("void type only accept null, not " + val);
        }
    }
}
