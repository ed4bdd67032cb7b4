/*
 * Maps "byte" to nullable byte. Reading converts the current value with Convert.ToByte, which
 * throws outside 0–255, and writing widens the byte to int.
 */
using System;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
    internal sealed class ByteRpcType : IRpcType {
        public Type Type {
            get { return typeof (byte?); }
        }

        public string TypeString {
            get { return "byte"; }
        }

        public object FromJson(ForwardReader reader) {
            return Convert.ToByte(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val) {
            writer.Write((int)(byte)val);
        }
    }
}
