/*
 * Rpc endpoints under /sbin that describe a method's signature. GetMethodSignature converts the
 * method handler's rpc types into type strings. PrepareMethod turns each of those strings back
 * into a CLR type and walks it with Process. Process collects object metadata and named-value
 * definitions for everything reachable from the types, through list and dictionary elements,
 * related types and object properties. The two dictionaries passed down the recursion also act as
 * visited sets.
 */
using System.Linq;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.JsonRpc;
using Rallevex.EnterpriseServices.Ert;
using System.Collections.Generic;
using Rallevex.Utils;
using System;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    //可在rpc方法上使用 RpcAttribute(RpcFlags)进行特殊设置
    //1. SkipAuth 不调用authenticate认证
    [Rpc(RpcFlags.Default), ErtPath("/sbin")]
    static class Rpcs
    {
        //也不需要认证
        [RpcAttribute(RpcFlags.SkipAuth)]
        public static MethodSignature GetMethodSignature(string method)
        {
            // The return type and the argument types are written out in their TypeString form.
            var rpcHandler = Helper.GetRpcHandler(method);
            var retType = rpcHandler.ReturnType.TypeString;
            var argTypes = rpcHandler.ArgumentTypes.Select(x => x.TypeString).ToList();
            return new MethodSignature(retType, argTypes);
        }

        //也不需要认证, 因为文档目录本身是不能访问的
        [RpcAttribute(RpcFlags.SkipAuth)]
        public static Tuple<MethodSignature, Dictionary<string, RpcObjectMeta>, Dictionary<string, List<NamedValuePair>>> 
            PrepareMethod(string method)
        {
            var sig = GetMethodSignature(method);
            var metas = new Dictionary<string, RpcObjectMeta>();
            var namedValues = new Dictionary<string, List<NamedValuePair>>();

            // The return type is visited after the arguments. Each string is turned back into a
            // CLR type so Process can inspect it.
            foreach (var typeStr in sig.Arguments.Concat(new[] { sig.ReturnType }))
            {
                var t = RpcTypeString.Parse(typeStr);
                Process(t, namedValues, metas, typeStr);
            }

            return Tuple.Create(sig, metas, namedValues);
        }

        //将类型相关的信息都放进去, 比如NamedValue, 比如RpcObjectMeta中会引用到的类型等
        //这样做是为了客户端一次远程调用即可缓存全部的类型信息, 若是分成两次请求会引起性能问题
        internal static void Process(Type t, Dictionary<string, List<NamedValuePair>> namedValues, Dictionary<string, RpcObjectMeta> metas, string typeString)
        {
            // The parsed result is used only in the last branch. There the NullValueRpcTypeWrap
            // that RpcType.Parse always applies is unwrapped to reach the composite inner type.
            var rpcType = RpcType.Parse(t);
            Type idType;
            if (NamedValue.IsNamedValueType(t, out idType))
            {
                AddNamedValue(idType, namedValues);
            }
            else if (t.IsClass && RpcObjectScanner.IsRpcObject(t))
            {
                AddRpcObject(t, namedValues, metas, typeString);
            }
            else
            {
                var nullValueWrap = rpcType as RpcTypes.NullValueRpcTypeWrap;
                if (nullValueWrap != null)
                {
                    var compositeRpcType = nullValueWrap.Inner as ICompositeType;
                    if (compositeRpcType != null)
                    {
                        // List and dictionary element types recurse with their own type strings.
                        // Scalars are not composite and add nothing.
                        foreach (var elementType in compositeRpcType.GetElementTypes())
                        {
                            Process(elementType.Type, namedValues, metas, elementType.TypeString);
                        }
                    }
                }
            }
        }

        private static void AddRpcObject(Type t, Dictionary<string, List<NamedValuePair>> namedValues, Dictionary<string, RpcObjectMeta> metas, string typeString)
        {
            // The entry is stored before properties and related types are visited. An object that
            // refers back to itself therefore finds its own key and the recursion ends.
            if (!metas.ContainsKey(typeString))
            {
                var objMeta = ObjectMeta.Get(typeString);
                metas[typeString] = objMeta;

                var relatedTypesAttribute = t.EGetAttribute<RelatedTypesAttribute>();
                if (relatedTypesAttribute != null)
                {
                    foreach (var relatedType in relatedTypesAttribute.RelatedTyes)
                    {
                        // Related types are keyed by their own rpc TypeString, not by the caller's
                        // string.
                        var rpcType = RpcType.Parse(relatedType);
                        Process(relatedType, namedValues, metas, rpcType.TypeString);
                    }
                }

                //属性类型也需要处理
                foreach (var property in objMeta.Properties)
                {
                    Process(property.Type.Type, namedValues, metas, property.TypeString);
                }
            }
        }

        private static void AddNamedValue(Type idType, Dictionary<string, List<NamedValuePair>> namedValues)
        {
            var ertPath = ErtHelper.GetErtPathForType(idType);
            // Definitions are keyed by Ert path, so each named-value type is fetched at most once
            // per call.
            if (!namedValues.ContainsKey(ertPath))
            {
                namedValues[ertPath] = NamedValueRpcs.GetDefinition(ertPath);
            }
        }

    }
}
