/*
 * Carries byte arrays under the type string "bin" as base64 text: reading decodes the current
 * string value, and writing encodes the array into one JSON string.
 */
using System;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
    internal sealed class ByteArrayRpcType : IRpcType {
        public Type Type {
            get { return typeof(byte[]); }
        }

        public string TypeString {
            get { return "bin"; }
        }

        public object FromJson(ForwardReader reader) {
            return Convert.FromBase64String((string)reader.Value);
        }

        public void ToJson(JsonWriter writer, object val) {
            writer.Write(Convert.ToBase64String((byte[])val));
        }
    }
}
