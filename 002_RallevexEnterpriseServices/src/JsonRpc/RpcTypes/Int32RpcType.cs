/*
 * Maps int to a JSON number. Convert.ToInt32 rounds a fractional value to the nearest even
 * integer, so 2.5 becomes 2, and it throws OverflowException outside the int range.
 */
using Rallevex.Json;
using System;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class Int32RpcType : IRpcType {
    public Type Type {
      get { return typeof(int?); }
    }

    public string TypeString {
      get { return "int"; }
    }

    public object FromJson(ForwardReader reader) {
      return Int32FromJson(reader);
    }

    /// <summary>
    /// Also used by RequestRpcType to read the request id.
    /// </summary>
    public static int Int32FromJson(ForwardReader reader) {
      return Convert.ToInt32(reader.Value);
    }

    public void ToJson(JsonWriter writer, object val) {
      writer.Write((int)val);
    }
  }
}
