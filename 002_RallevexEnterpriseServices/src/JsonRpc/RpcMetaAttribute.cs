/*
 * An attribute that attaches one name/value pair as metadata. Its Catalog is always the constant
 * "Custom", and the name and value are fixed at construction.
 */
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    public sealed class RpcMetaAttribute : RpcMetaAttributeBase, IMetadata
    {
        public const string CustomCatalog = "Custom";

        public RpcMetaAttribute(string name, object value)
        {
            mName = name;
            mValue = value;
        }

        public string Catalog => CustomCatalog;
        public string Name => mName;
        public object Value => mValue;

        private readonly string mName;
        private readonly object mValue;
    }
}
