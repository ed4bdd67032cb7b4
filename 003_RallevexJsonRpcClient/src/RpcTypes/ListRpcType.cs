/*
 * Maps "[T]" descriptors to a converter for List<T>. The factory parses the element descriptor
 * through the client and instantiates ListRpcType<> by reflection with the element converter's
 * runtime Type, so nested lists recurse through Parse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    internal static class ListRpcType
    {
        public static IRpcType AsList(JsonRpcClient client, string rpcType)
        {
            if (RpcType.IsListType(rpcType))
            {
                var elementRpcType = RpcType.GetListElementType(rpcType);
                var rpcElementType = client.Parse(elementRpcType);
                var listType = typeof(ListRpcType<>).MakeGenericType(rpcElementType.Type);
                return (IRpcType)Activator.CreateInstance(listType, rpcElementType);
            }
            else
            {
                return null;
            }
        }
    }

    internal sealed class ListRpcType<T> : IRpcType
    {
        private readonly IRpcType mElementRpcType;

        public ListRpcType(IRpcType elementRpcType)
        {
            mElementRpcType = elementRpcType;
        }

        public Type Type { get { return typeof (List<T>); } }

        public object FromJson(ForwardReader reader)
        {
            // Each array item is read by the element converter, then Cast<T> unboxes the items
            // into a new List<T>.
            return JsonHelper.ReadArray(reader, r=> mElementRpcType.FromJson(r)).Cast<T>().ToList();
        }

        public void ToJson(JsonWriter writer, object val)
        {
            var list = (IEnumerable<T>) val;
            JsonHelper.WriteArray(writer, list, mElementRpcType);
        }

        public object Pro1DefaultValue
        {
			// Returns a new empty list per call, so defaults are never shared.
			get { return new List<T>(); }
        }
    }
}
