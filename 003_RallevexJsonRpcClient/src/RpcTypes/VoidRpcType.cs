/*
 * Both directions raise the same NotSupportedException, built by one helper whose message includes
 * the value's text; only Pro1DefaultValue answers, with null.
 */
using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    /// <summary>
    /// "void": no value. Only null passes (through the null wrapper); anything else throws.
    /// </summary>
    internal sealed class VoidRpcType : IRpcType
    {
        /// <summary>
        /// typeof(void) names the result type; no value of it can exist, which is why both
        /// conversions throw.
        /// </summary>
        public Type Type { get { return typeof(void); } }

        public object FromJson(ForwardReader reader)
        {
            throw NewNotSupportedException(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            throw NewNotSupportedException(val);
        }

        public object Pro1DefaultValue
        {
            get { return null; }
        }

        private static NotSupportedException NewNotSupportedException(object val)
        {
            return new NotSupportedException("void type only accept null, not " + val);
        }
    }
}
