/*
 * Carries a Guid as a JSON string: Guid.Parse reads any of its accepted formats, and ToString
 * writes the default hyphenated 36-character form.
 */
using Rallevex.Json;
using System;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class GuidRpcType : IRpcType {
    public Type Type {
      get { return typeof(Guid?); }
    }

    public string TypeString {
      get { return "guid"; }
    }

    public object FromJson(ForwardReader reader) {
      return Guid.Parse((string)reader.Value);
    }

    public void ToJson(JsonWriter writer, object val) {
      writer.Write(((Guid)val).ToString());
    }
  }
}
