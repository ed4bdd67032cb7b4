/*
 * Publishes, under /sbin/LookupValue, every lookup-value set with its indexed names, so a client
 * can load all of them in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.Json;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.JsonRpc {
    [ErtPath("/sbin/LookupValue")]
    [Rpc(RpcFlags.Default)]
    internal static class LookupValueRpcs {
        [Rpc]
        public static List<Tuple<int, List<Tuple<int, String>>>> GetNameset() {
            var result = new List<Tuple<int, List<Tuple<int, String>>>>();
            // Set indexes are ushort values, widened to int for the result.
            foreach (ushort idx in LookupValue.Settings.GetAll()) {
                var item = LookupValue.Settings.GetPairs(idx)
                    .Select(x => Tuple.Create((int)x.Index, x.Name)).ToList();
                result.Add(Tuple.Create((int)idx, item));
            }
            return result;
        }
    }
}
