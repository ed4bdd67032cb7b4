/*
 * Reads a JSON array into a List by materializing the ReadItems sequence from ListRpcTypeBase,
 * which also supplies the item type and the writing side.
 */
using Rallevex.Json;
using System;
using System.Linq;


namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes {
  internal sealed class ListRpcType<T> : ListRpcTypeBase<T> {
    public ListRpcType(Type type, IRpcType itemType)
        : base(type, itemType) {
    }

    public override object FromJson(ForwardReader reader) {
      return ReadItems(reader).ToList();
    }
  }
}
