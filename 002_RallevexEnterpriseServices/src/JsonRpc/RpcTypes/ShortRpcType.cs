/*
 * Maps a JSON number to a boxed short, for values of type short?, tagged "short" in rpc type
 * strings.
 */
using Rallevex.Json;
using System;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    internal sealed class ShortRpcType : IRpcType
    {
        public Type Type
        {
            get { return typeof(short?); }
        }

        public string TypeString
        {
            get { return "short"; }
        }

        public object FromJson(ForwardReader reader)
        {
            // Convert.ToInt16 rounds non-integer values and throws OverflowException outside
            // -32768..32767, for example on 40000.
            return Convert.ToInt16(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            // Unboxing needs val to be a boxed short; a boxed int throws InvalidCastException.
            writer.Write((Int16)val);
        }
    }
}
