/*
 * Maps JSON values to strings for the string type, tagged "str" in rpc type strings.
 */
using Rallevex.Json;
using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    internal sealed class StringRpcType : IRpcType
    {
        public Type Type
        {
            get { return typeof(string); }
        }

        public string TypeString
        {
            get { return "str"; }
        }

        public object FromJson(ForwardReader reader)
        {
            return StringFromJson(reader);
        }

        /// <summary>
        /// Static so other code can read a string without an instance; Convert.ToString also turns
        /// a non-string value, such as a number, into its text.
        /// </summary>
        public static string StringFromJson(ForwardReader reader)
        {
            return Convert.ToString(reader.Value);
        }

        public void ToJson(JsonWriter writer, object val)
        {
            // A val that is not a string fails this cast with InvalidCastException.
            writer.Write((string)val);
        }
    }
}
