/*
 * Generic base that fixes the RpcType's .NET type to T and seals Type for subclasses.
 */
using System;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal abstract class ErtObjectRpcType<T> : ErtObjectRpcType {
    protected ErtObjectRpcType() {
    }

    public sealed override Type Type {
      get { return typeof(T); }
    }
  }
}
