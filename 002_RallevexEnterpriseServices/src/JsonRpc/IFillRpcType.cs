/*
 * An RPC type that can read JSON into an already existing object.
 */
using System;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.JsonRpc {
    interface IFillRpcType : IRpcType {
        void FromJson(ForwardReader reader, Object existObj);
    }
}
