/*
 * An outgoing RPC: headers plus a settable JSON body string.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.JsonRpc {
    public interface IRpcRespose {
        IDictionary<String, String> Headers { get; }
        String Json { get; set; }
    }
}
