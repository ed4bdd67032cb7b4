/*
 * Maps "{str:V}" descriptors to a converter for Dictionary<string, V>. The factory parses the
 * value descriptor through the client, then builds the generic converter by reflection so its type
 * parameter matches the value converter's runtime Type. Reading and writing hand each value to
 * that converter.
 */
using System;
using System.Collections.Generic;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    internal static class DictRpcType
    {
        /// <summary>
        /// Returns null for a non-dictionary descriptor; a non-"str" key or a missing top-level
        /// colon throws JsonRpcException.
        /// </summary>
        public static IRpcType AsDictRpcType(JsonRpcClient client, string rpcType)
        {
            if (RpcType.IsDictType(rpcType))
            {
                string keyRpcType, valueRpcType;
                RpcType.GetDictKeyValueType(rpcType, out keyRpcType, out valueRpcType);
                RpcType.ValidKeyType(rpcType, keyRpcType);
                var rpcValueType = client.Parse(valueRpcType);
                var dictType = typeof(DictRpcType<>).MakeGenericType(rpcValueType.Type);
                return (IRpcType)Activator.CreateInstance(dictType, rpcValueType);
            }
            else
            {
                return null;
            }
        }
    }

    internal sealed class DictRpcType<TValue> : IRpcType
    {
        private readonly IRpcType mValueType;
        public DictRpcType(IRpcType valueType)
        {
            mValueType = valueType;
        }

        public Type Type { get { return typeof (Dictionary<string, TValue>); } }

        /// <summary>
        /// A fresh adapter per call collects the entries. ReadObject asks it for a handler per key,
        /// and each handler reads one value with the value converter.
        /// </summary>
        public object FromJson(ForwardReader reader)
        {
            var adapter = new ObjectAdapter(mValueType);
            JsonHelper.ReadObject(reader, adapter);
            return adapter.Result;
        }

        public void ToJson(JsonWriter writer, object val)
        {
            var dict = (Dictionary<string, TValue>) val;
            writer.BeginObject();
            foreach (var kv in dict)
            {
                writer.WriteName(kv.Key);
                mValueType.ToJson(writer, kv.Value);
            }
            writer.EndObject();
        }

        /// <summary>
        /// Each call returns a new empty dictionary, so callers never share one instance.
        /// </summary>
        public object Pro1DefaultValue
        {
			get { return new Dictionary<string, TValue>(); }
        }

        private sealed class ObjectAdapter : JsonHelper.IReadObjectAdapter
        {
            public readonly Dictionary<string, TValue> Result = new Dictionary<string, TValue>();
            private readonly IRpcType mValueType;
            public ObjectAdapter(IRpcType valueType)
            {
                mValueType = valueType;
            }

            public Action<ForwardReader> GetHandler(string key)
            {
                return r =>
                {
                    var val = mValueType.FromJson(r);
                    // Dictionary.Add throws ArgumentException if the same key appears twice in one
                    // JSON object.
                    Result.Add(key, (TValue)val);
                };
            }
        }
    }
}
