/*
 * Maps long to a JSON number by way of double in both directions; the reader's value must be a
 * boxed double, and any fraction is truncated toward zero.
 */
using Rallevex.Json;
using System;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class LongRpcType : IRpcType {
    public Type Type {
      get { return typeof(long?); }
    }

    public string TypeString {
      get { return "long"; }
    }

    public object FromJson(ForwardReader reader) {
      return (long)(double)reader.Value;
    }

    public void ToJson(JsonWriter writer, object val) {
      writer.Write((double)(long)val);
    }
  }
}
