/*
 * Serializes a value of any type as a tagged object {"t": type code, "v": value}, so the reader
 * can pick the matching converter. Writing asks the client for the value's type code and passes
 * the "v" payload to Helper.ToJson with that code. Reading stores "t" and then hands the "v" token
 * to Helper.FromJson with it. Null maps to JSON null in both directions.
 */
using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes {
    internal sealed class ObjectRpcType : IRpcType {
        private readonly JsonRpcClient mClient;

        public ObjectRpcType(JsonRpcClient client) {
            mClient = client;
        }

        public Type Type { get { return typeof(object); } }

        #region IRpcType 成员

        public object FromJson(ForwardReader reader) {
            if (reader.TokenType == TokenType.Null)
                return null;

            var adapter = new Adapter(mClient);
            JsonHelper.ReadObject(reader, adapter);
            return adapter.Result;
        }

        public void ToJson(JsonWriter writer, object val) {
            if (val == null) {
                writer.WriteNull();
                return;
            }

            // The same code is written as "t" and used to serialize "v", so the tag and the
            // payload encoding always agree.
            var tyCode = mClient.ParseTypeString(val);

            writer.BeginObject();
            {
                writer.WriteName("t");
                writer.Write(tyCode);

                writer.WriteName("v");
                Helper.ToJson(mClient, tyCode, writer, val);
            }
            writer.EndObject();
        }

        public object Pro1DefaultValue {
            get { return null; }
        }
        #endregion

        /// <summary>
        /// Collects the type code and records whether "v" was seen. "v" is decoded the moment it is
        /// reached, so the order of keys matters.
        /// </summary>
        sealed class Adapter : JsonHelper.IReadObjectAdapter {
            private object mResult;
            private string mValueType;
            private bool mValueHit;
            private readonly JsonRpcClient mClient;

            public Adapter(JsonRpcClient client) {
                mClient = client;
            }

            public Action<ForwardReader> GetHandler(string key) {
                switch (key) {
                    case "t":
                        return OnT;
                    case "v":
                        return OnV;
                    default:
                        return null;
                }
            }

            private void OnT(ForwardReader reader) {
                mValueType = (string)reader.Value;
            }

            private void OnV(ForwardReader reader) {
                mValueHit = true;
                // Keys are handled in document order, so {"v":1,"t":...} fails here because the
                // type is still null when "v" arrives.
                RCheck.NotNull(mValueType, "attr 'v' should after attr 't'");
                mResult = Helper.FromJson(mClient, mValueType, reader);
            }


            /// <summary>
            /// Presence is judged by mValueHit rather than mResult, because a decoded value can
            /// itself be null.
            /// </summary>
            public object Result {
                get {
                    RCheck.True(mValueHit, "required attr 'v' not exist");
                    return mResult;
                }
            }
        }
    }
}
