using Rallevex.Json;
using System;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class DoubleRpcType : IRpcType {
    public Type Type {
      get { return typeof(double?); }
    }

    public string TypeString {
      get { return "double"; }
    }

    public object FromJson(ForwardReader reader) {
      // Convert accepts any numeric or string token; a null value gives 0.
      return Convert.ToDouble(reader.Value);
    }

    public void ToJson(JsonWriter writer, object val) {
      writer.Write((double)val);
    }
  }
}
