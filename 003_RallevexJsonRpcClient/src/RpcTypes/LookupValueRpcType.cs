using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    /// <summary>
    /// "lookup": the server's LookupValue, which travels as its int code; the client keeps the code.
    /// </summary>
    internal sealed class LookupValueRpcType : IRpcType
    {
        public Type Type { get { return typeof(int?); } }

        public object FromJson(ForwardReader reader)
        {
            return (int)(double)reader.Value;
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((int)val);
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }
}
