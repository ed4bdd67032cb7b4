/*
 * Writes an Error as "code" and "message", plus "detail" when that is not null. The type is
 * write-only: reading and TypeString throw NotImplementedException, and ResponseRpcType uses the
 * shared Default instance.
 */
using Rallevex.Json;
using System;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class ErrorRpcType : IRpcType {
    public static readonly ErrorRpcType Default = new ErrorRpcType();

    public Type Type {
      get { return typeof(Error); }
    }

    public string TypeString {
      get { throw new NotImplementedException(); }
    }

    public object FromJson(ForwardReader reader) {
      throw new NotImplementedException();
    }

    public void ToJson(JsonWriter writer, object val) {
      var error = (Error)val;
      writer.BeginObject();
      writer.WriteName("code");
      writer.Write(error.Code);
      writer.WriteName("message");
      writer.Write(error.Message);
      if (error.Detail != null) {
        writer.WriteName("detail");
        writer.Write(error.Detail);
      }
      writer.EndObject();
    }
  }
}
