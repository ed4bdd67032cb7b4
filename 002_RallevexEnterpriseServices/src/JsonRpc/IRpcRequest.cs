/*
 * An incoming RPC: string headers plus the JSON body text.
 */
using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.JsonRpc {
    public interface IRpcRequest {
        IDictionary<String, String> Headers { get; }
        String Json { get; }
    }
}
