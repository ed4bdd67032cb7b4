/*
 * Carries a value of any supported type as {"t": typeString, "v": value}, so the receiver can
 * choose the decoder from the value itself. Writing looks up the RpcType from the runtime type;
 * reading parses "t" back into an RpcType before it decodes "v".
 */
using Rallevex.Json;
using Rallevex.Utils;
using System;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class ObjectRpcType : IRpcType {
    public Type Type {
      get { return typeof(object); }
    }

    public string TypeString {
      get { return "object"; }
    }

    public object FromJson(ForwardReader reader) {
      return JsonHelper.ReadObject(reader, new Adapter());
    }

    private class Adapter : JsonHelper.IReadObjectAdapter<object> {
      private object mResult;
      private string mType;

      public Action<ForwardReader, string> GetHandler(string key) {
        switch (key) {
          case "t":
            return onType;
          case "v":
            return onValue;
          default:
            return null;
        }
      }

      private void onValue(ForwardReader reader, string key) {
        // "t" must appear before "v" in the object, because the type string is only known once
        // onType has run.
        RCheck.NotNull(mType);
        IRpcType type = RpcType.Parse(RpcTypeString.Parse(mType));
        mResult = type.FromJson(reader);
      }

      private void onType(ForwardReader reader, string key) {
        mType = (string)reader.Value;
      }

      public object Result {
        get {
          // Guarded by RCheck.NotNull, which covers an object that had no "v" key.
          RCheck.NotNull(mResult);
          return mResult;
        }
      }
    }

    public void ToJson(JsonWriter writer, object val) {
      IRpcType type = RpcType.Parse(val.GetType());
      writer.BeginObject();
      writer.WriteName("t");
      writer.Write(type.TypeString);
      writer.WriteName("v");
      type.ToJson(writer, val);
      writer.EndObject();
    }
  }
}
