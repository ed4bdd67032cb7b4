/*
 * Converts RpcPropertyMeta to and from a JSON object with "name", "type" and an optional
 * "defaultvalue". Writing stores the type as its type string and encodes the default value with
 * the property's own rpc type, so the value's JSON shape follows that type. Reading goes through a
 * partial ReadObjectAdapter whose key handlers fill fields and whose accessors throw
 * JsonRpcException when a required key is missing.
 */
using Rallevex.Json;
using System;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    /// <summary>
    /// {
    ///     name: name
    ///     type: rpctype
    ///     defaultvalue: value
    /// }
    /// </summary>
    internal sealed partial class RpcPropertyMetaRpcType : ErtObjectRpcType<RpcPropertyMeta>
    {
        public override object FromJson(ForwardReader reader)
        {
            var readObjectAdapter = new ReadObjectAdapter();
            // The object that ReadObject produces with this adapter is returned directly as the
            // result.
            return JsonHelper.ReadObject(reader, readObjectAdapter);
        }

        public override void ToJson(JsonWriter writer, object val)
        {
            RpcPropertyMeta prop= (RpcPropertyMeta)val;
            writer.BeginObject();
            {
                writer.WriteName("name");
                writer.Write(prop.Name);
                writer.WriteName("type");
                writer.Write(prop.TypeString); 
                // A null default leaves the key out entirely, so readers see no "defaultvalue" key
                // rather than a JSON null.
                if (prop.DefaultValue != null)
                {
                    writer.WriteName("defaultvalue");
                    // Example: a property whose Type is ShortRpcType writes its default as a JSON
                    // number through that type's ToJson.
                    prop.Type.ToJson(writer, prop.DefaultValue);
                }
            }
            writer.EndObject();
        }

        /// <summary>
        /// Shared instance used when a property list is written.
        /// </summary>
        public static readonly RpcPropertyMetaRpcType Default = new RpcPropertyMetaRpcType();

        private sealed partial class ReadObjectAdapter : JsonHelper.IReadObjectAdapter<RpcPropertyMeta>
        {
            string mName;
            string mType;
            object DefaultValue;

            public Action<ForwardReader, string> GetHandler(string key)
            {
                switch (key)
                {
                    case "name": return OnName;
                    case "type": return OnType;
                    case "defaultvalue": return OnDefaultValue;
                    default: return null;
                }
            }

            private void OnName(ForwardReader reader, string name)
            {
                mName = (string)reader.Value;
            }

            private void OnType(ForwardReader reader, string name)
            {
                mType = (string)reader.Value;
            }

            private string PropType
            {
                get
                {
                    // Throws instead of returning null, so a missing "type" key surfaces as a
                    // JsonRpcException with a plain message.
                    if (mType == null)
                    {
                        throw new JsonRpcException("lack type field", "");
                    }
                    return mType;
                }
            }

            private string Name
            {
                get
                {
                    if (mName == null)
                    {
                        throw new JsonRpcException("lack name field", "");
                    }
                    return mName;
                }
            }
        }
    }
}
