/*
 * Maps a NamedValue to a bare JSON number and back. Reading converts the token to a 16-bit integer
 * and builds the NamedValue from the client, the id type name and that number, while writing emits
 * the value as an int.
 */
using System;
using Rallevex.Json;
using Rallevex.JsonRpc.Client.Data;

namespace Rallevex.JsonRpc.Client.RpcTypes {
    internal sealed class NamedValueRpcType : IRpcType {
        private readonly string mIdType;
        private readonly JsonRpcClient mClient;

        public NamedValueRpcType(JsonRpcClient client, string idType) {
            mIdType = idType;
            mClient = client;
        }

        #region IRpcType 成员

        public object FromJson(ForwardReader reader) {
            // Convert.ToInt16 throws OverflowException for numbers outside -32768..32767, e.g.
            // 40000.
            var val = Convert.ToInt16(reader.Value);
            return NamedValue.Create(mClient, mIdType, val);
        }

        public void ToJson(JsonWriter writer, object val) {
            var nameVal = (NamedValue)val;
            writer.Write((int)nameVal.Value);
        }

        public object Pro1DefaultValue {
            get { throw new NotSupportedException(); }
        }
        #endregion

        public System.Type Type {
            get { return typeof(NamedValue); }
        }
    }
}
