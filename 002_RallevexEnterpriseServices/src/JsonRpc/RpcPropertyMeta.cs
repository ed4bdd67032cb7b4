/*
 * Describes one property by its name, rpc type and default value. The read adapter builds it from
 * JSON and reads the default value with this type.
 */
namespace Rallevex.EnterpriseServices.JsonRpc
{
    /// <summary>
    /// One property of an RpcObjectMeta: name, rpc type and default value.
    /// </summary>
    [RpcObject]
    internal sealed class RpcPropertyMeta
    {
        private readonly string mName;
        private readonly IRpcType mType;
        private readonly object mDefaultValue;

        /// <summary>
        /// When the default value is omitted it stays null.
        /// </summary>
        public RpcPropertyMeta(string name, IRpcType type, object defaultValue = null)
        {
            mName = name;
            mType = type;
            mDefaultValue = defaultValue;
        }

        public string Name { get { return mName; } }
        public IRpcType Type { get { return mType; } }
        /// <summary>
        /// Read from the type on each call, so a null type makes this property throw
        /// NullReferenceException.
        /// </summary>
        public string TypeString { get { return mType.TypeString; } }
        public object DefaultValue { get { return mDefaultValue; } }
    }
}
