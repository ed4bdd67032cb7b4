/*
 * Maps "decimal" to nullable decimal. Reading converts whatever value the reader holds with
 * Convert.ToDecimal, and writing emits the decimal directly.
 */
using System;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
    internal sealed class DecimalRpcType : IRpcType {
        public Type Type {
            get { return typeof (decimal?); }
        }

        public string TypeString {
            get { return "decimal"; }
        }

        public object FromJson(ForwardReader reader) {
            return Convert.ToDecimal(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val) {
            writer.Write((decimal)val);
        }
    }
}
