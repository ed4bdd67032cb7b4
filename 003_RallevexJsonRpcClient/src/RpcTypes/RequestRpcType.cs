/*
 * Serializes a Request as {"v", "id", "method", "params"} and reads it back. The argument
 * converters come from the client's signature for the method path given to the constructor. They
 * are fetched on first use and reused for every later write and read. ToJson writes each argument
 * with the converter at the same index. The nested Adapter checks the protocol and method name,
 * reads "id", and decodes "params" by position into an array sized by the signature.
 */
using System;
using System.Collections.Generic;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes {
    internal sealed class RequestRpcType : IRpcType {
        private readonly string mMethodPath;
        private readonly JsonRpcClient mClient;
        IList<IRpcType> mArgTypes;

        public RequestRpcType(string methodPath, JsonRpcClient client) {
            mMethodPath = methodPath;
            mClient = client;
        }

        public Type Type { get { return typeof(Request); } }

        /// <summary>
        /// Fetched from the client on first access and cached in mArgTypes.
        /// </summary>
        private IList<IRpcType> ArgTypes {
            get {
                return mArgTypes ?? (mArgTypes = 
                    mClient.GetSignature(mMethodPath).ArgumentTypes);
            }
        }

        #region IRpcType 成员

        public object FromJson(ForwardReader reader) {
            var adapter = new Adapter(this);
            JsonHelper.ReadObject(reader, adapter);
            return adapter.Result;
        }

        public void ToJson(JsonWriter writer, object val) {
            var req = (Request)val;
            
            writer.BeginObject();

            // The "v" field is written only for protocols above One, so a Protocol.One request
            // carries no version field.
            if (mClient.Protocol > Protocol.One) {
                writer.WriteName("v");
                writer.Write((int)mClient.Protocol);
            }

            writer.WriteName("id");
            writer.Write(req.ID);

            writer.WriteName("method");
            writer.Write(req.Method);

            writer.WriteName("params");
            // The array length comes from the signature, not from req.Args. Each index 0..Count-1
            // is paired with its converter, so req.Args must hold at least Count entries.
            JsonHelper.WriteArray(
                writer,
                ArgTypes.Count,
                (w, i) => ArgTypes[i].ToJson(w, req.Args[i]));

            writer.EndObject();
        }

        public object Pro1DefaultValue {
            get { throw new NotSupportedException(); }
        }
        #endregion

        sealed class Adapter : JsonHelper.IReadObjectAdapter {
            readonly RequestRpcType mOwner;
            int mID;
            Object[] mArgs;

            public Adapter(RequestRpcType owner) {
                mOwner = owner;
            }


            public object Result {
                get {
                    RCheck.NotNull(mID, "Request lack 'id' field");
                    RCheck.NotNull(mArgs, "Request lack 'params' field");
                    return new Request(mID, mOwner.mMethodPath, mArgs);
                }
            }

            #region IReadObjectAdapter 成员

            public Action<ForwardReader> GetHandler(string key) {
                switch (key) {
                    case "v":
                        return r => {
                            // The number arrives as a double and is cast to the Protocol enum. Any
                            // value other than the client's own protocol stops the read with a
                            // JsonRpcException.
                            if (mOwner.mClient.Protocol != (Protocol)(double)r.Value) {
                                throw new JsonRpcException("Protocol mismatch");
                            }
                        };
                    case "id":
                        // The token is unboxed as double before the int cast, e.g. 3.0 becomes id
                        // 3.
                        return r => mID = (int)(double)r.Value;
                    case "method":
                        return OnMethod;
                    case "params":
                        return OnParams;
                    default:
                        return null;
                }
            }

            private void OnMethod(ForwardReader reader) {
                var m = (string)reader.Value;
                // The method name in the message must equal the path this converter was created
                // for.
                PCheck.Assert(m == mOwner.mMethodPath);
            }

            private void OnParams(ForwardReader reader) {
                // The array is sized by the signature, and element idx is decoded by the converter
                // at idx and stored in mArgs[idx].
                mArgs = new object[mOwner.ArgTypes.Count];
                JsonHelper.ReadArray(
                    reader,
                    (r, idx) => {
                        var val = mOwner.ArgTypes[idx].FromJson(r);
                        mArgs[idx] = val;
                    });
            }
            #endregion
        }
    }
}
