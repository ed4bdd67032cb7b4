/*
 * Converts RpcObjectMeta to and from JSON objects with a "name" string and a "props" array. The
 * constructor resolves the RpcPropertyMeta converter once through the client, and reading passes
 * each array element to it through a per-call adapter. The adapter stores fields as their handlers
 * fire and checks them only when FromJson builds the result. Writing emits "name" first, then the
 * props in the order Properties enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    internal sealed class RpcObjectMetaRpcType : IRpcType
    {
        private readonly JsonRpcClient mClient;
        private readonly IRpcType mPropertyRpcType;

        public RpcObjectMetaRpcType(JsonRpcClient client)
        {
            mClient = client;
            mPropertyRpcType = client.Parse(RpcType.RPC_PROPERTY_META_PATH);
        }

        public Type Type { get { return typeof(RpcObjectMeta); } }

        public object FromJson(ForwardReader reader)
        {
            var adapter = new Adapter(this);
            JsonHelper.ReadObject(reader, adapter);
            // Reading adapter.Name and adapter.Props runs their RCheck.NotNull checks, so both
            // fields are checked only after the whole object has been read.
            return new RpcObjectMeta(adapter.Name, adapter.Props);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            var rpcObjectMeta = (RpcObjectMeta) val;
            writer.BeginObject();
            writer.WriteName("name");
            writer.Write(rpcObjectMeta.Name);
            writer.WriteName("props");
            writer.BeginArray();
            // Looks up the property meta converter through mClient.Parse on every write rather
            // than using the one cached in mPropertyRpcType.
            var rpcPropertyMetaRpcType = mClient.Parse(RpcType.RPC_PROPERTY_META_PATH);
            foreach (var rpcPropertyMeta in rpcObjectMeta.Properties)
            {
                rpcPropertyMetaRpcType.ToJson(writer, rpcPropertyMeta);
            }
            writer.EndArray();
            writer.EndObject();
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }

        private sealed class Adapter : JsonHelper.IReadObjectAdapter
        {
            private readonly RpcObjectMetaRpcType mOwner;
            private List<RpcPropertyMeta> mProps;
            private string mName;

            public Adapter(RpcObjectMetaRpcType owner)
            {
                mOwner = owner;
            }

            public Action<ForwardReader> GetHandler(string key)
            {
                switch (key)
                {
                    case "name": return OnName;
                    case "props": return OnProps;
                    // Any other key gets no handler.
                    default: return null;
                }
            }

            public string Name
            {
                get
                {
                    RCheck.NotNull(mName, "RpcObjectMeta lack name field");
                    return mName;
                }
            }

            public List<RpcPropertyMeta> Props
            {
                get
                {
                    RCheck.NotNull(mProps, "RpcObjectMeta lack props field");
                    return mProps;
                }
            }

            private void OnProps(ForwardReader reader)
            {
                // Each array element is read through ConvertToPropMeta and collected into a new
                // list; a later "props" key would replace it.
                mProps = JsonHelper.ReadArray(reader, ConvertToPropMeta).ToList();
            }

            private void OnName(ForwardReader reader)
            {
                mName = (string) reader.Value;
            }

            private RpcPropertyMeta ConvertToPropMeta(ForwardReader reader)
            {
                // Uses the owner's cached converter, which is why the adapter keeps a reference to
                // its RpcObjectMetaRpcType.
                return (RpcPropertyMeta) mOwner.mPropertyRpcType.FromJson(reader);
            }
        }
    }
}
