/*
 * Carries a NamedValue<TID> as its numeric value, which must fit a short (-32768 to 32767) or
 * Convert.ToInt16 throws. The type string names the ert path of TID, as in "namedvalue(path)", and
 * writing widens the value to int.
 */
using Rallevex.EnterpriseServices.Ert;
using Rallevex.Json;
using Rallevex.Utils;
using System;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class NamedValueRpcType<TID> : IRpcType {
    public Type Type {
      get { return typeof(NamedValue<TID>?); }
    }

    public string TypeString {
      get {
        string ertPath = ErtHelper.GetErtPathForType(typeof(TID));
        return "namedvalue(" + ertPath + ")";
      }
    }

    public object FromJson(ForwardReader reader) {
      short val = Convert.ToInt16(reader.Value);
      return NamedValue.Create(typeof(TID), val);
    }

    public void ToJson(JsonWriter writer, object val) {
      writer.Write((int)((INamedValue)val).Value);
    }
  }
}
