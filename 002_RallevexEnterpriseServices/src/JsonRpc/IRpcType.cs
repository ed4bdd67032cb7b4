/*
 * Maps one .NET Type, named by TypeString, to and from JSON through a forward reader and a writer.
 * The contracts live in IRpcTypeContract.
 */
using System;
using System.Diagnostics.Contracts;
using Rallevex.Json;

namespace Rallevex.EnterpriseServices.JsonRpc {
    [ContractClass(typeof(IRpcTypeContract))]
    public interface IRpcType {
        String TypeString { get; }
        Type Type { get; }

        Object FromJson(ForwardReader reader);
        void ToJson(JsonWriter writer, Object val);
    }
}
