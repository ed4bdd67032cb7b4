/*
 * Adds JSON null handling around another RpcType: a null token reads as null and a null value
 * writes null. Every other case passes through to the inner type, whose Type and TypeString this
 * wrapper reuses.
 */
using Rallevex.Json;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class NullValueRpcTypeWrap : IFillRpcType {
    private readonly IRpcType mInner;

    public NullValueRpcTypeWrap(IRpcType inner) {
      mInner = inner;
    }

    public IRpcType Inner {
      get { return mInner; }
    }

    public System.Type Type {
      get { return mInner.Type; }
    }

    public string TypeString {
      get { return mInner.TypeString; }
    }

    public object FromJson(ForwardReader reader) {
      if (reader.TokenType == TokenType.Null) {
        return null;
      } else {
        return mInner.FromJson(reader);
      }
    }

    public void ToJson(JsonWriter writer, object val) {
      if (val == null) {
        writer.WriteNull();
      } else {
        mInner.ToJson(writer, val);
      }
    }

    public void FromJson(Rallevex.Json.ForwardReader reader, object existObj) {
      // On a null token the existing object is left as it is; otherwise the inner type must also
      // implement IFillRpcType, or the cast throws.
      if (reader.TokenType != Rallevex.Json.TokenType.Null) {
        ((IFillRpcType)mInner).FromJson(reader, existObj);
      }
    }
  }
}
