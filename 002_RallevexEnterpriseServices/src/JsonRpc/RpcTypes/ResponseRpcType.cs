/*
 * Writes a Response as "id" and "result", plus "error" when one is set. The result is encoded with
 * the RpcType given to Get, and the error with ErrorRpcType.Default. Instances are created only
 * through Get and shared per result type through a static cache; reading and TypeString are not
 * supported.
 */
using Rallevex.EnterpriseServices.Ert;
using Rallevex.Json;
using Rallevex.Utils;
using System;
using System.Collections.Concurrent;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class ResponseRpcType : IRpcType {
    private readonly IRpcType mResultType;

    private ResponseRpcType(IRpcType resultType) {
      mResultType = resultType;
    }

    public Type Type {
      get { return typeof(Response); }
    }

    public string TypeString {
      get { throw new NotImplementedException(); }
    }

    public object FromJson(ForwardReader reader) {
      throw new NotImplementedException();
    }

    public void ToJson(JsonWriter writer, object val) {
      var response = (Response)val;
      writer.BeginObject();
      writer.WriteName("id");
      writer.Write(response.ID);
      writer.WriteName("result");
      // "result" is written in every response, including one that carries an error, so mResultType
      // receives whatever Result holds.
      mResultType.ToJson(writer, response.Result);
      if (response.Error != null) {
        writer.WriteName("error");
        ErrorRpcType.Default.ToJson(writer, response.Error);
      }
      writer.EndObject();
    }

    private static readonly ConcurrentDictionary<IRpcType, ResponseRpcType> mCache = new ConcurrentDictionary<IRpcType, ResponseRpcType>();

    public static ResponseRpcType Get(IRpcType type) {
      // Registers the cache's Clear with ResetUtil on each call.
      ResetUtil.Add(mCache.Clear);
      // GetOrAdd returns one shared instance per result RpcType.
      return mCache.GetOrAdd(type, CacheLoader);
    }

    private static ResponseRpcType CacheLoader(IRpcType type) {
      return new ResponseRpcType(type);
    }
  }
}
