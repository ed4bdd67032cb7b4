/*
 * Parses an incoming JSON-RPC call of the form {"id", "method", "params"} into a Request; writing
 * and TypeString are not supported. The method name selects the handler's argument RpcTypes, which
 * mMethodCache stores per method name, and each entry of "params" is decoded by the type at its
 * position. Unknown keys and missing parts raise RequestFormatException with a code: 400 for a
 * malformed request, 402 for an argument that fails to parse, and 407 for a wrong argument count.
 */
using Rallevex.Json;
using Rallevex.Utils;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class RequestRpcType : IRpcType {
    public static readonly RequestRpcType Default = new RequestRpcType();

    private RequestRpcType() {
    }

    public Type Type {
      get { return typeof(Request); }
    }

    public string TypeString {
      get { throw new NotImplementedException(); }
    }

    public object FromJson(ForwardReader reader) {
      // Registers the cache's Clear with ResetUtil before each parse.
      ResetUtil.Add(mMethodCache.Clear);
      return JsonHelper.ReadObject(reader, new Adapter(this));
    }

    private readonly ConcurrentDictionary<string, IRpcType[]> mMethodCache = new ConcurrentDictionary<string, IRpcType[]>();

    private sealed class Adapter : JsonHelper.IReadObjectAdapter<Request> {
      /// <summary>
      /// int.MinValue marks an id that was never read, so a request whose id is int.MinValue is
      /// rejected as missing.
      /// </summary>
      private int mId = int.MinValue;
      private string mMethod;
      private object[] mParams;
      private readonly RequestRpcType mOwner;
      private IRpcType[] mArgTypes;

      public Adapter(RequestRpcType owner) {
        mOwner = owner;
      }

      public Request Result {
        get {
          if (mId == int.MinValue || mMethod == null || mParams == null) {
            throw NewFormatException(400);
          }
          return new Request(mId, mMethod, mParams);
        }
      }

      public Action<ForwardReader, string> GetHandler(string key) {
        switch (key) {
          case "id":
            return onId;
          case "method":
            return onMethod;
          case "params":
            return onParams;
          default:
            throw NewFormatException(400);
        }
      }

      private void onMethod(ForwardReader reader, string key) {
        mMethod = StringRpcType.StringFromJson(reader);
        // Argument types are looked up once per method name and reused for later requests.
        mArgTypes = mOwner.mMethodCache.GetOrAdd(mMethod, x => Helper.GetRpcHandler(x).ArgumentTypes.ToArray());
      }

      private void onParams(ForwardReader reader, string key) {
        mParams = ReadParams(reader);
        // This check catches arrays that are too short; a too-long array already fails with 407 in
        // GetArgRpcType. For example, three params for a two-argument method fail at index 2.
        if (mParams.Length != ArgCount) {
          throw NewFormatException(407);
        }
      }

      private int ArgCount {
        get { return ArgTypes.Length; }
      }

      /// <summary>
      /// "method" must come before "params"; otherwise the first argument lookup finds no types and
      /// throws 400.
      /// </summary>
      private IRpcType[] ArgTypes {
        get {
          if (mArgTypes == null) {
            throw new RequestFormatException(400);
          }
          return mArgTypes;
        }
      }

      private void onId(ForwardReader reader, string key) {
        mId = Int32RpcType.Int32FromJson(reader);
      }

      private object[] ReadParams(ForwardReader reader) {
        return JsonHelper.ReadArrayWithIdx(reader, (r, i) => ReadItem(reader, i)).ToArray();
      }

      private object ReadItem(ForwardReader reader, int i) {
        IRpcType type = this.GetArgRpcType(i);
        try {
          return type.FromJson(reader);
        } catch (FormatException) {
          // Only FormatException is mapped to 402; any other exception from the type passes
          // through unchanged.
          throw NewFormatException(402);
        }
      }

      private IRpcType GetArgRpcType(int i) {
        IRpcType type;
        try {
          type = ArgTypes[i];
        } catch (IndexOutOfRangeException) {
          throw NewFormatException(407);
        }
        return type;
      }
    }

    private static RequestFormatException NewFormatException(int code) {
      return new RequestFormatException(code);
    }

    public void ToJson(JsonWriter writer, object val) {
      throw new NotImplementedException();
    }
  }
}
