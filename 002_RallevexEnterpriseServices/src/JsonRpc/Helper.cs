/*
 * Resolves an RPC method name, used as an ERT path, to its handler.
 */
using System;
using Rallevex.EnterpriseServices.Ert;

namespace Rallevex.EnterpriseServices.JsonRpc {
    static class Helper {
        public static IRpcHandler GetRpcHandler(string method) {
            Entry e;
            try {
                e = Entry.CurrentRoot.GetPath(method);
            }
            catch (ErtPathNotFoundException) {
                // A missing path is reported as 404.
                throw new RequestFormatException(404);
            }
            if (e.Type != "rpc") {
                // An entry that exists but is not of type "rpc" is reported as 403.
                throw new RequestFormatException(403);
            }
            return (IRpcHandler)e.Data;
        }

    }
}
