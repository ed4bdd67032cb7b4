/*
 * Converts RpcObjectMeta to and from a JSON object holding a "name" string and a "props" array of
 * property descriptions. Writing emits both keys in that order and hands each property element to
 * the shared RpcPropertyMetaRpcType instance. Reading passes the object to a private Adapter. The
 * Adapter's key handlers store the two keys, in any order, into its fields, and parse each
 * property element through a type resolved once in the constructor. The meta is built only after
 * the whole object has been read.
 */
using Rallevex.Json;
using Rallevex.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    /// <summary>
    /// {
    ///     name: rpc name
    ///     props: [ 
    ///         {
    ///             name: property name,
    ///             type: rpctype,
    ///             defaultvalue: json value
    ///         }...
    ///     ]
    /// }
    /// </summary>
    internal sealed class RpcObjectMetaRpcType : ErtObjectRpcType<RpcObjectMeta>
    {
        /// <summary>
        /// Resolved once per instance, so every property element on the read path reuses it instead
        /// of parsing the type again.
        /// </summary>
        private readonly IRpcType mPropertyRpcType;

        public RpcObjectMetaRpcType()
        {
            mPropertyRpcType = RpcType.Parse(typeof(RpcPropertyMeta));
        }

        public override object FromJson(ForwardReader reader)
        {
            // A new adapter per call keeps the field state of one parse from leaking into the
            // next.
            var readHelper = new Adapter(this);
            JsonHelper.ReadObject(reader, readHelper);
            // Reading Result checks that both keys appeared; if either was absent, the check
            // throws here rather than during the read.
            return readHelper.Result;
        }

        public override void ToJson(JsonWriter writer, object val)
        {
            RpcObjectMeta obj = (RpcObjectMeta)val;
            writer.BeginObject();
            {
                writer.WriteName("name");
                writer.Write(obj.Name);
                writer.WriteName("props");
                {
                    JsonHelper.WriteArray(writer, obj.Properties, RpcPropertyMetaRpcType.Default);
                }
            }
            writer.EndObject();
        }

        private sealed class Adapter : JsonHelper.IReadObjectAdapter<RpcObjectMeta>
        {
            private readonly RpcObjectMetaRpcType mOwner;
            private string mName = null;
            private List<RpcPropertyMeta> mProps = null;

            public Adapter(RpcObjectMetaRpcType owner)
            {
                mOwner = owner;
            }

            /// <summary>
            /// Maps each JSON key to the handler that stores it; any other key gets null.
            /// </summary>
            public Action<ForwardReader, string> GetHandler(string key)
            {
                switch (key)
                {
                    case "name": return OnName;
                    case "props": return OnProps;
                    default: return null;
                }
            }

            public RpcObjectMeta Result
            {
                get { return new RpcObjectMeta(Name, Props); }
            }

            private void OnProps(ForwardReader reader, string name)
            {
                // Each array element is parsed by ConvertToPropMeta; a second "props" key would
                // replace the earlier list.
                mProps = JsonHelper.ReadArray<RpcPropertyMeta>(reader, ConvertToPropMeta).ToList();
            }

            private void OnName(ForwardReader reader, string name)
            {
                mName = (string)reader.Value;
            }

            private RpcPropertyMeta ConvertToPropMeta(ForwardReader reader)
            {
                return (RpcPropertyMeta)mOwner.mPropertyRpcType.FromJson(reader);
            }

            public string Name
            {
                get
                {
                    RCheck.NotNull(mName, "RpcObjectMeta lack name field");
                    return mName;
                }
            }

            private List<RpcPropertyMeta> Props
            {
                get
                {
                    RCheck.NotNull(mProps, "RpcObjectMeta lack props field");
                    return mProps;
                }
            }
        }
    }
}
