/*
 * Serves metadata for objects addressed by ERT path. Get handles two kinds of entry. "rpcobj"
 * entries hold a .NET Type. "bo" entries hold a DmoInfo, which is mapped to its class's .NET type.
 * Both kinds are described by RpcObjectMeta.Get. Prepare adds what the object depends on:
 * Rpcs.Process collects the metadata of related types and named-value lists, so a client can fetch
 * everything in one call.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.Json;
using Rallevex.Utils;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.JsonRpc {
    [Rpc(RpcFlags.Default)]
    internal static class ObjectMeta {
        /// <summary>
        /// 提供一个 ErtPath ，返回该对象的所有信息
        /// </summary>
        /// <param name="ertPath">ErtPath for RpcObject</param>
        [Rpc(RpcFlags.SkipAuth)]
        public static RpcObjectMeta Get(string ertPath) {
            // Blank or whitespace-only paths are rejected before any lookup.
            if (String.IsNullOrWhiteSpace(ertPath)) {
                throw new ArgumentException("ertPath can not be null or empty", "ertPath");
            }
            var root = Entry.CurrentRoot;
            var entry = root.GetPath(ertPath);
            var type = entry.Type;
            switch (type) {
                case "rpcobj":
                    return GetRpcObjectMeta(entry);
                case "bo":
                    return GetBOClassMeta(entry);
            }
            // Any entry type other than the two above is rejected here.
            RCheck.Fail("Not RpcObject or BOClass");
            return null;
        }

        /// <summary>
        /// 提供一个 ErtPath ，返回该对象以及依赖的类型的所有信息
        /// </summary>
        /// <param name="ertPath">ErtPath for RpcObject</param>
        [Rpc(RpcFlags.SkipAuth)]
        public static Tuple<RpcObjectMeta, Dictionary<String, RpcObjectMeta>,
            Dictionary<String, List<NamedValuePair>>> Prepare(string ertPath) {
            var objMeta = Get(ertPath);
            var propTypes = new Dictionary<String, RpcObjectMeta>();
            var namedValueList = new Dictionary<String, List<NamedValuePair>>();
            // The path is also parsed as a type string; this is what drives collection of the
            // related types.
            var type = RpcTypeString.Parse(ertPath);
            Rpcs.Process(type, namedValueList, propTypes, ertPath);
            // The requested object is already the first tuple item, so its own entry is taken out
            // of the dependent types. Remove does nothing if the entry is absent.
            propTypes.Remove(ertPath); 
            return Tuple.Create(objMeta, propTypes, namedValueList);
        }

        private static RpcObjectMeta GetBOClassMeta(Entry entry) {
            var dmoInfo = (DmoInfo)entry.Data;
            var type = dmoInfo.DmoClass.NeedDotNetType();
            return RpcObjectMeta.Get(type);
        }

        private static RpcObjectMeta GetRpcObjectMeta(Entry entry) {
             return RpcObjectMeta.Get((Type) entry.Data);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RelatedTypesAttribute : Attribute {
        /// <summary>
        /// Holds the array passed to the constructor; the property hands back that same array.
        /// </summary>
        private readonly Type[] mRelatedTyes;
        public RelatedTypesAttribute(params Type[] relatedTyes) {
            mRelatedTyes = relatedTyes;
        }

        public Type[] RelatedTyes {
            get {
                return mRelatedTyes;
            }
        }
    }
}
