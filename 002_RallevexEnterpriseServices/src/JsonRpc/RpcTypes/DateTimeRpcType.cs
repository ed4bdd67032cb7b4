using System;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
    internal sealed class DateTimeRpcType : IRpcType {
        public Type Type {
            get { return typeof (DateTime?); }
        }

        public string TypeString {
            get { return "datetime"; }
        }

        public object FromJson(ForwardReader reader) {
            // The date string format is defined by Rallevex.Json, so both directions must use the
            // same helper pair.
            return Rallevex.Json.JsonHelper.DecodeDateTime((string)reader.Value);
        }

        public void ToJson(JsonWriter writer, object val) {
            // Unboxing to DateTime throws for null, so callers must skip null values.
            writer.Write(Rallevex.Json.JsonHelper.EncodeDateTime((DateTime)val));
        }
    }
}
