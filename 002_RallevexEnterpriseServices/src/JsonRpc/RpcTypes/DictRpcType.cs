/*
 * Maps string-keyed dictionaries to JSON objects, decoding and encoding every value with one
 * shared value RpcType. Reading fills a new Dictionary<string, T>; writing walks any IDictionary
 * and casts each key to string.
 */
using Rallevex.Json;
using Rallevex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class DictRpcType<T> : IRpcType, ICompositeType {
    private readonly Type mType;
    private readonly IRpcType mValueRpcType;

    public DictRpcType(Type type, IRpcType valueRpcType) {
      mType = type;
      mValueRpcType = valueRpcType;
    }

    public Type Type {
      get { return mType; }
    }

    public string TypeString {
      // A value type whose TypeString is "int" gives "{str:int}".
      get { return "{str:" + mValueRpcType.TypeString + "}"; }
    }

    public object FromJson(ForwardReader reader) {
      return JsonHelper.ReadObject<IDictionary<string, T>>(reader, new Adapter(this));
    }

    private sealed class Adapter : JsonHelper.IReadObjectAdapter<IDictionary<string, T>> {
      private readonly IDictionary<string, T> mResult;
      private readonly IRpcType mValueType;

      public Adapter(DictRpcType<T> owner) {
        mResult = new Dictionary<string, T>();
        mValueType = owner.mValueRpcType;
      }

      public Action<ForwardReader, string> GetHandler(string key) {
        // Every key is accepted and routed to ReadItem.
        return ReadItem;
      }

      private void ReadItem(ForwardReader reader, string key) {
        // The assignment uses the indexer, so a repeated key keeps its last value.
        mResult[key] = (T)mValueType.FromJson(reader);
      }

      public IDictionary<string, T> Result {
        get { return mResult; }
      }
    }

    public void ToJson(JsonWriter writer, object val) {
      // The DefaultValue.Empty marker writes {} without ever being cast to IDictionary.
      if (val == DefaultValue.Empty) {
        writer.EmptyObject();
      } else {
        IDictionary dict = (IDictionary)val;
        writer.BeginObject();
        foreach (DictionaryEntry e in dict) {
          writer.WriteName((string)e.Key);
          mValueRpcType.ToJson(writer, e.Value);
        }
        writer.EndObject();
      }
    }

    public IEnumerable<IRpcType> GetElementTypes() {
      return new IRpcType[] { mValueRpcType };
    }
  }
}
