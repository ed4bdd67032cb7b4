/*
 * Converts Guid values to and from JSON strings. Reading uses Guid.Parse, which throws
 * FormatException on malformed text; writing uses the default hyphenated form. There is no default
 * value.
 */
using System;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    internal sealed class GuidRpcType : IRpcType
    {
        public Type Type { get { return typeof(Guid?); } }

        public object FromJson(Rallevex.Json.ForwardReader reader)
        {
            return Guid.Parse((string)reader.Value);
        }

        public void ToJson(Rallevex.Json.JsonWriter writer, object val)
        {
            var guid = (Guid)val;
            writer.Write(guid.ToString());
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }
    }
}
