/*
 * Maps the RPC type string "bool" to nullable bool: reading returns the reader's current value as
 * is, and writing emits it as a JSON boolean.
 */
using System;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
    internal sealed class BooleanRpcType : IRpcType {
        public Type Type {
            get { return typeof (bool?); }
        }

        public string TypeString {
            get { return "bool"; }
        }

        public object FromJson(ForwardReader reader) {
            return reader.Value;
        }

        public void ToJson(JsonWriter writer, object val) {
            writer.Write((bool)val);
        }
    }
}
