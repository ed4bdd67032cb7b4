/*
 * Serializes a Response as {"id", "result", "error"} and reads it back. The result converter is
 * parsed from the result type name the first time it is needed and then cached. Errors go through
 * ErrorRpcType.Default in both directions. The nested Adapter fills id, result and error in
 * whatever order the keys arrive, and builds the Response only when Result is read.
 */
using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes {
    internal sealed class ResponseRpcType : IRpcType {
        private readonly string mResultType;
        private readonly JsonRpcClient mClient;
        IRpcType mResultRpcType;

        public ResponseRpcType(JsonRpcClient client, string resultType) {
            mClient = client;
            mResultType = resultType;
        }

        private IRpcType ResultRpcType {
            // Parsed from the type name on first use and kept in mResultRpcType for every later
            // call.
            get { return mResultRpcType ?? (mResultRpcType = mClient.Parse(mResultType)); }
        }

        public Type Type { get { return typeof(Response); } }

        #region IRpcType 成员

        public object FromJson(ForwardReader reader) {
            var adapter = new Adapter(this);
            JsonHelper.ReadObject(reader, adapter);
            return adapter.Result;
        }

        public void ToJson(JsonWriter writer, object val) {

            var res = (Response)val;

            writer.BeginObject();

            writer.WriteName("id");
            writer.Write(res.ID);

            writer.WriteName("result");
            // "result" is always written, even alongside an error. "error" is added only when
            // res.Error is non-null.
            ResultRpcType.ToJson(writer, res.Result);

            if (res.Error != null) {
                writer.WriteName("error");
                ErrorRpcType.Default.ToJson(writer, res.Error);
            }

            writer.EndObject();
        }

        public object Pro1DefaultValue {
            get { throw new NotSupportedException(); }
        }
        #endregion

        class Adapter : JsonHelper.IReadObjectAdapter {
            private readonly ResponseRpcType mOwner;
            private int mId;
            /// <summary>
            /// A missing "result" or "error" key leaves these null, so the Response carries a null
            /// result or no error.
            /// </summary>
            private object mResult;
            private Error mError;

            public Adapter(ResponseRpcType owner) {
                mOwner = owner;
            }

            public Action<ForwardReader> GetHandler(string key) {
                switch (key) {
                    case "id":
                        return OnID;
                    case "result":
                        return OnResult;
                    case "error":
                        return OnError;
                    default:
                        return null;
                }
            }


            public Response Result {
                get {
                    RCheck.NotNull(mId, "Response lack 'id' field'");
                    return new Response(mId, mResult, mError);
                }
            }

            private void OnID(ForwardReader reader) {
                // Convert.ToInt32 accepts the numeric token whatever its boxed type, e.g. a double
                // 5.0 gives 5.
                mId = Convert.ToInt32(reader.Value);
            }

            private void OnResult(ForwardReader reader) {
                mResult = mOwner.ResultRpcType.FromJson(reader);
            }

            private void OnError(ForwardReader reader) {
                mError = (Error)ErrorRpcType.Default.FromJson(reader);
            }
        }
    }
}
