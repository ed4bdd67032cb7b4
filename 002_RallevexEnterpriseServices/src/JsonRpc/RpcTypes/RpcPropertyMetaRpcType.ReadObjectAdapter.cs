using Rallevex.Json;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    internal sealed partial class RpcPropertyMetaRpcType
    {
        private sealed partial class ReadObjectAdapter
        {
            public RpcPropertyMeta Result
            {
                get { return new RpcPropertyMeta(Name, ParsePropType(), DefaultValue); }
            }

            /// <summary>
            /// The default value is read with the property's own rpc type, so "type" must come
            /// before "defaultvalue".
            /// </summary>
            private void OnDefaultValue(ForwardReader reader, string name)
            {
                DefaultValue = ParsePropType().FromJson(reader);
            }

            private IRpcType ParsePropType()
            {
                return RpcType.Parse(RpcTypeString.Parse(PropType));
            }
        }
    }
}
