using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    /// <summary>
    /// Maps a JSON null to a null value and back, without the inner converter seeing it; the
    /// server wraps every converter the same way.
    /// </summary>
    internal sealed class NullValueRpcTypeWrap : IRpcType
    {
        private readonly IRpcType mInner;

        public NullValueRpcTypeWrap(IRpcType inner)
        {
            mInner = inner;
        }

        public Type Type { get { return mInner.Type; } }

        public object FromJson(ForwardReader reader)
        {
            if (reader.TokenType == TokenType.Null)
            {
                return null;
            }
            return mInner.FromJson(reader);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            if (val == null)
            {
                writer.WriteNull();
            }
            else
            {
                mInner.ToJson(writer, val);
            }
        }

        public object Pro1DefaultValue
        {
            get { return mInner.Pro1DefaultValue; }
        }
    }
}
