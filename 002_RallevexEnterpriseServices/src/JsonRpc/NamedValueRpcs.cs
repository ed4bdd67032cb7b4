/*
 * Publishes, under /sbin/NamedValue, the definition of one named-value id type. The client passes
 * the type's ERT path, which ToNamedValueIdType resolves to the Type stored by NamedValueScanner.
 * GetMaskDict builds a reverse index from each value to the mask names that include it.
 * GetDefinition then pairs each named value with its masks.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.Json;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.JsonRpc {
    [ErtPath("/sbin/NamedValue")]
    [Rpc(RpcFlags.Default)]
    internal static class NamedValueRpcs {
        /// <summary>
        /// 通过 ErtPath 获得具体 Definition
        /// </summary>
        /// <param name="namedValueIdType">ErtPath</param>
        [Rpc]
        public static List<NamedValuePair> GetDefinition(string namedValueIdType) {
            var nType = ToNamedValueIdType(namedValueIdType);
            var maskDict = GetMaskDict(nType);
            // 获取当前 idType 的所有值 
            var names = NamedValue.GetNames(nType);
            var values = NamedValue.GetValues(nType);
            // Names and values are read as parallel arrays, so index i of one must match index i
            // of the other.
            PCheck.Assert(names.Length == values.Length);
            // 返回对应的 name-masks 数据
            var nl = new List<NamedValuePair>();
            for (int i = 0; i < names.Length; i++) {
                // Slots with an empty name are left out of the result.
                if (names[i].Length == 0) continue;
                nl.Add(new NamedValuePair(names[i], values[i], maskDict.Get(values[i])));
            }
            return nl;
        }

        /// <summary>
        /// Builds the value-to-mask index. If mask M1 holds values 1 and 2 and mask M2 holds 2, the
        /// result is 1 to [M1] and 2 to [M1, M2], with names in mask order.
        /// </summary>
        private static Dictionary<int, List<String>> GetMaskDict(Type idType) {
            var maskDict = new Dictionary<int, List<String>>();
            // 创建 value-mask 索引
            foreach (var maskName in NamedValue.GetMasks(idType)) {
                var values = NamedValue.GetValues(idType, maskName);
                foreach (var objValue in values) {
                    maskDict.GetOrAdd(objValue, x => new List<string>())
                        .Add(maskName);
                }
            }
            return maskDict;
        }

        private static Type ToNamedValueIdType(String namedValueIdType) {
            // The entry's data must be a Type; any other data fails the cast.
            return (Type)Entry.CurrentRoot.GetPath(namedValueIdType).Data;
        }
    }
}
