/*
 * An RPC type made of other types, which lists its element types.
 */
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.JsonRpc {
    interface ICompositeType {
        IEnumerable<IRpcType> GetElementTypes();
    }
}
