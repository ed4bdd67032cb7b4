using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    /// <summary>
    /// "str". Numbers read as their text, as the server does.
    /// </summary>
    internal sealed class StringRpcType : IRpcType
    {
        public Type Type { get { return typeof(string); } }

        public object FromJson(ForwardReader reader)
        {
            return Convert.ToString(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            writer.Write((string)val);
        }

        public object Pro1DefaultValue
        {
            get { return null; }
        }
    }
}
