/*
 * One RPC handler. It processes a request context and describes itself by argument and return
 * types, flags and metadata.
 */
using System;
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.JsonRpc {
    public interface IRpcHandler {
        void ProcessRequest(RpcContext context);
        IEnumerable<IRpcType> ArgumentTypes { get; }
        IRpcType ReturnType { get; }
        RpcFlags Flags { get; }
        IEnumerable<IMetadata> Meta { get; }
    }
}
