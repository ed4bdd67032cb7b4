/*
 * Abstract base for rpc types whose TypeString is the Ert path of their CLR Type; subclasses
 * supply that Type and the JSON reading and writing.
 */
using System;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.Json;
using Rallevex.Utils;
using Rallevex.EnterpriseServices.DataForm;

namespace Rallevex.EnterpriseServices.JsonRpc.RpcTypes
{
    abstract class ErtObjectRpcType : IRpcType
    {
        public abstract Type Type { get; }
        public abstract object FromJson(ForwardReader reader);
        public abstract void ToJson(JsonWriter writer, object val);

        public string TypeString
        {
            get { return Rallevex.EnterpriseServices.Ert.ErtHelper.GetErtPathForType(Type); }
        }
    }
}
