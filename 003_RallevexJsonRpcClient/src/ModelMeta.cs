/*
 * Describes a remote object type and its properties as immutable metadata, and obtains that
 * metadata by calling the client. Resolve builds a protocol-specific path and passes the type name
 * as the only argument.
 */
using System;
using System.Collections.Generic;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client {
    public sealed class RpcObjectMeta {
        private readonly string mName;
        private readonly IList<RpcPropertyMeta> mProperties;

        public RpcObjectMeta(string name, List<RpcPropertyMeta> props) {
            mName = name;
            // AsReadOnly wraps the caller's list without copying it, so later changes to that list
            // still show through Properties; a null list throws here.
            mProperties = props.AsReadOnly();
        }

        public string Name { get { return mName; } }

        public IList<RpcPropertyMeta> Properties { get { return mProperties; } }

        internal static RpcObjectMeta Resolve(JsonRpcClient client, string rpcType) {
            string getRpcObjectMetaPath = ErtPath.GetGetRpcObjectMetaPath( client.Protocol, rpcType );
            // A result of another type throws InvalidCastException, while null comes back as null.
            return (RpcObjectMeta) client.Call( getRpcObjectMetaPath, new object[] {rpcType} );
        }
    }

    public sealed class RpcPropertyMeta {
        private readonly string mName;
        private readonly string mType;
        private readonly object mDefaultValue;

        public RpcPropertyMeta(string name, string type, object defaultValue) {
            mName = name;
            mType = type;
            mDefaultValue = defaultValue;
        }

        public string Name { get { return mName; } }

        public string Type { get { return mType; } }

        public object DefaultValue { get { return mDefaultValue; } }
    }
}
