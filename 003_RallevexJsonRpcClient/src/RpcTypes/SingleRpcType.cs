/*
 * Reads any JSON value that Convert.ToSingle accepts as a float and writes the value back as a
 * float; it has no Pro1 default, so asking for one throws.
 */
using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    internal sealed class SingleRpcType : IRpcType
    {
        public Type Type { get { return typeof(float?); } }

        public object FromJson(ForwardReader reader)
        {
            return Convert.ToSingle(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((float)val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }
}
