using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    /// <summary>
    /// "entitykey": the server's EntityKey, which travels as its Int64 value in a JSON number; the
    /// client keeps the long.
    /// </summary>
    internal sealed class EntityKeyRpcType : IRpcType
    {
        public Type Type { get { return typeof(long?); } }

        public object FromJson(ForwardReader reader)
        {
            return (long)(double)reader.Value;
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((double)(long)val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }
}
