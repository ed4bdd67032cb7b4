/*
 * Carries Money<TID> as a plain decimal number. Reading converts the value with Convert.ToDecimal
 * and then with the explicit Money conversion; writing emits the Value exposed through IMoney.
 */
using Rallevex.Json;
using Rallevex.Utils;
using System;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class MoneyRpcType<TID> : IRpcType {
    public Type Type {
      get { return typeof(Money<TID>?); }
    }

    public string TypeString {
      get { return "money"; }
    }

    public object FromJson(ForwardReader reader) {
      decimal dval = Convert.ToDecimal(reader.Value);
      return (Money<TID>)dval;
    }

    public void ToJson(JsonWriter writer, object val) {
      writer.Write(((IMoney)val).Value);
    }
  }
}
