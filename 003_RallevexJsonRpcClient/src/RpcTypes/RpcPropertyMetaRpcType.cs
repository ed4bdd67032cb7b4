/*
 * Converts RpcPropertyMeta (a property's name, type name and default value) to and from {"name",
 * "type", "defaultvalue"}. Under Protocol.One the default is never written, and a received
 * "defaultvalue" key is rejected. The default then comes from the Pro1DefaultValue of the parsed
 * property type. Other protocols write and read the default with Helper, using the property's type
 * name. ReadObjectAdapter only collects the fields; missing ones are detected when FromJson builds
 * the result.
 */
using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes {
    internal sealed class RpcPropertyMetaRpcType : IRpcType {
        private readonly JsonRpcClient mClient;

        public RpcPropertyMetaRpcType(JsonRpcClient client) {
            mClient = client;
        }

        public System.Type Type {
            get { return typeof(RpcPropertyMeta); }
        }

        #region IRpcType 成员

        public object FromJson(ForwardReader reader) {
            var adapter = new ReadObjectAdapter(mClient);
            JsonHelper.ReadObject(reader, adapter);
            // Arguments evaluate in order Name, PropType, DefaultValue, so a missing name is
            // reported before a missing type.
            return new RpcPropertyMeta(
                adapter.Name,
                adapter.PropType,
                adapter.DefaultValue);
        }

        public void ToJson(JsonWriter writer, object val) {
            var obj = (RpcPropertyMeta)val;
            writer.BeginObject();
            {
                writer.WriteName("name");
                writer.Write(obj.Name);

                writer.WriteName("type");
                writer.Write(obj.Type);

                // A null default is left out under every protocol, so under protocols other than
                // One it reads back as null.
                if (obj.DefaultValue != null && mClient.Protocol != Protocol.One) {
                    writer.WriteName("defaultvalue");
                    Helper.ToJson(mClient, obj.Type, writer, obj.DefaultValue);
                }
            }
            writer.EndObject();
        }

        public object Pro1DefaultValue {
            get { throw new NotSupportedException(); }
        }
        #endregion

        sealed class ReadObjectAdapter : JsonHelper.IReadObjectAdapter {
            private string mName;
            private string mType;
            private readonly JsonRpcClient mClient;
            private object mDefaultValue;

            public ReadObjectAdapter(JsonRpcClient client) {
                mClient = client;
            }

            public Action<ForwardReader> GetHandler(string key) {
                switch (key) {
                    case "name":
                        return OnName;
                    case "type":
                        return OnType;
                    case "defaultvalue":
                        return OnDefaultValue;
                    default:
                        return null;
                }
            }

            private void OnName(ForwardReader reader) {
                mName = (string)reader.Value;
            }

            private void OnType(ForwardReader reader) {
                mType = (string)reader.Value;
            }

            private void OnDefaultValue(ForwardReader reader) {
                // Under Protocol.One the key itself is an error, whatever its value.
                if (mClient.Protocol == Protocol.One) {
                    throw new JsonRpcException("Protocol 1 do not support defaultValue field");
                }
                // Decoding needs PropType, so "type" must come before "defaultvalue". Otherwise
                // PropType throws the missing-type error.
                mDefaultValue = Helper.FromJson(mClient, PropType, reader);
            }

            /// <summary>
            /// Throws JsonRpcException with code 591 when "type" was absent, and that exception
            /// surfaces from FromJson or OnDefaultValue.
            /// </summary>
            public string PropType {
                get {
                    if (mType == null) {
                        throw new JsonRpcException(591, "lack type field", "");
                    }
                    return mType;
                }
            }

            /// <summary>
            /// Same 591 error as PropType, raised when "name" was absent.
            /// </summary>
            public string Name {
                get {
                    if (mName == null) {
                        throw new JsonRpcException(591, "lack name field", "");
                    }
                    return mName;
                }
            }

            public object DefaultValue {
                get {
                    // Under Protocol.One the default is derived from the property type.
                    // ObjectRpcType and RpcObjectRpcType give null. Types whose Pro1DefaultValue
                    // throws NotSupportedException, such as TableRpcType, make reading the meta
                    // fail.
                    if (mClient.Protocol == Protocol.One) {
                        return mClient.Parse(PropType).Pro1DefaultValue;
                    } else
                        return mDefaultValue;
                }
            }
        }
    }
}
