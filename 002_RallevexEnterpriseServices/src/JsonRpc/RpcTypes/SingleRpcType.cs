/*
 * Maps a JSON number to a boxed float, for values of type float?, tagged "single" in rpc type
 * strings.
 */
using Rallevex.Json;
using System;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    internal sealed class SingleRpcType : IRpcType
    {
        public Type Type
        {
            get { return typeof(float?); }
        }

        public string TypeString
        {
            get { return "single"; }
        }

        public object FromJson(ForwardReader reader)
        {
            // Convert.ToSingle narrows a double to the nearest float, so 0.1 reads back with float
            // precision only.
            return Convert.ToSingle(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            // val must be a boxed float; a boxed double fails this unboxing cast.
            writer.Write((float)val);
        }
    }
}
