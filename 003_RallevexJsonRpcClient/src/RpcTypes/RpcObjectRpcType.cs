/*
 * Converts an RpcObject to and from a JSON object with one key per property. A map from property
 * name to converter is built lazily from the client's metadata for the type name, and both
 * directions share it. Writing skips any property whose value equals the default in the object's
 * metadata. Reading creates a new RpcObject, sets each key using the converter for that name, and
 * calls AcceptChanges once all keys are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rallevex.Json;
using Rallevex.JsonRpc.Client.Data;

namespace Rallevex.JsonRpc.Client.RpcTypes {
    internal sealed class RpcObjectRpcType : IRpcType {
        private readonly string mRpcType;
        private readonly JsonRpcClient mClient;
        /// <summary>
        /// Filled once by Props. Keys are property names and values are their parsed converters.
        /// </summary>
        private Dictionary<string, IRpcType> mProps;

        public RpcObjectRpcType(JsonRpcClient client, string rpcType) {
            mClient = client;
            mRpcType = rpcType;
        }

        #region IRpcType 成员

        public object FromJson(ForwardReader reader) {
            var adapter = new Adapter(this);
            JsonHelper.ReadObject(reader, adapter);
            var val = adapter.Result;
            val.AcceptChanges();
            return val;
        }

        public void ToJson(JsonWriter writer, object val) {
            writer.BeginObject();

            var obj = (RpcObject)val;
            foreach (var p in Props) {
                WriteProperty(writer, obj, p.Key, p.Value);
            }

            writer.EndObject();
        }

        private static void WriteProperty(
            JsonWriter writer, RpcObject obj, 
            string propName, IRpcType propRpcType) {
            var propVal = obj.Get<object>(propName);
            // Properties equal to their metadata default are omitted. For example, a property
            // whose default is 0 and which holds 0 writes nothing, and the reader sees the key
            // absent.
            if (EqualsToDefaultValue(obj.Meta, propName, propVal))
                return;

            writer.WriteName(propName);
            propRpcType.ToJson(writer, propVal);
        }

        private static bool EqualsToDefaultValue(RpcObjectMeta meta, string propName, object propVal) {
            // First throws InvalidOperationException when the object's metadata has no property
            // with this name.
            var propMeta = meta.Properties.First(x => x.Name == propName);
            return Object.Equals(propVal, propMeta.DefaultValue);
        }

        #endregion

        private Dictionary<string, IRpcType> Props {
            get {
                // EnsureInitialized runs the factory while mProps is null and stores the result.
                // Concurrent callers may each run it, but only one dictionary is kept.
                return LazyInitializer.EnsureInitialized(
                    ref mProps,
                    () => {
                        var meta = mClient.GetRpcObjectMeta(mRpcType);
                        // ToDictionary throws ArgumentException if the metadata lists the same
                        // property name twice.
                        return meta.Properties.ToDictionary(
                            x => x.Name,
                            x => mClient.Parse(x.Type));
                    });
            }
        }

        public System.Type Type {
            get { return typeof(RpcObject); }
        }

        public object Pro1DefaultValue {
            get { return null; }
        }

        sealed class Adapter : JsonHelper.IReadObjectAdapter {
            private readonly RpcObjectRpcType mParent;
            public readonly RpcObject Result;


            public Adapter(RpcObjectRpcType parent) {
                mParent = parent;
                Result = new RpcObject(parent.mClient, parent.mRpcType);
            }
            #region IReadObjectAdapter 成员

            public Action<ForwardReader> GetHandler(string key) {
                // Every key gets a handler, so unknown names are rejected in GetProp rather than
                // ignored. Each value is decoded and then stored with Set.
                return (r) => {
                    var val = ReadProp(key, r);
                    Result.Set(key, val);
                };
            }

            private object ReadProp(string propName, ForwardReader reader) {
                var prop = GetProp(propName);
                return prop.FromJson(reader);
            }

            /// <summary>
            /// A missing dictionary key raises KeyNotFoundException, which is turned into a
            /// JsonRpcException with code 592 naming the property and the type.
            /// </summary>
            private IRpcType GetProp(string propName) {
                try {
                    return mParent.Props[propName];
                } catch (KeyNotFoundException) {
                    string msg = "Unknown rpcobject property '{0}' of '{1}'";
                    msg = string.Format(msg, propName, mParent.mRpcType);
                    throw new JsonRpcException(592, msg, "");
                }
            }
            #endregion
        }
    }
}
