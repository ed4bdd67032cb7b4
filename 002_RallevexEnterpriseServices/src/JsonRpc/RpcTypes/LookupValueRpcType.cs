/*
 * Carries a LookupValue as its int code. Reading requires a boxed double and truncates it, so 3.9
 * becomes code 3; writing emits ToInt32 directly.
 */
using Rallevex.Json;
using Rallevex.Utils;
using System;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class LookupValueRpcType : IRpcType {
    public Type Type {
      get { return typeof(LookupValue?); }
    }

    public string TypeString {
      get { return "lookup"; }
    }

    public object FromJson(ForwardReader reader) {
      return LookupValue.FromInt32((int)(double)reader.Value);
    }

    public void ToJson(JsonWriter writer, object val) {
      writer.Write(((LookupValue)val).ToInt32());
    }
  }
}
