/*
 * Type visitor that registers classes in the ERT tree as it walks them. Classes with
 * RpcObjectAttribute become "rpcobj" entries holding the Type, and business-object classes become
 * "bo" entries holding a factory for their DmoInfo. Both are placed under Entry.CurrentRoot at
 * ErtHelper's path for the type.
 */
using System;
using Rallevex.EnterpriseServices.Ert;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.JsonRpc
{
    public sealed class RpcObjectScanner : Rallevex.Utils.Reflection.TypeVisitor
    {
        public override bool StartVisitType(Type type, Rallevex.Utils.Reflection.TypeType typeType)
        {
            switch (typeType) {
            case Rallevex.Utils.Reflection.TypeType.Class:
                // RpcObject is checked first, so a class with both markers is registered only as
                // an rpc object.
                if (RpcObjectAttribute.IsRpcObject(type)) {
                    Register(type);
                    return false;
                }
                if (FendaVan.WebPluginFramework.BOClassAttribute.IsBo(type)) {
                    RegisterBo(type);
                    return false;
                }
                break;
            }

            // Every path returns false, whether or not the type was registered.
            return false;
        }

        internal static bool IsRpcObject(Type type)
        {
            return RpcObjectAttribute.IsRpcObject(type) ||
                   FendaVan.WebPluginFramework.BOClassAttribute.IsBo(type);
        }

        internal static void Register(Type rpcObjectType)
        {
            string path = ErtHelper.GetErtPathForType(rpcObjectType);

            Entry.CreateEntry(path, Entry.CurrentRoot, rpcObjectType, "rpcobj");
        }

        internal static void RegisterBo(Type dmoType)
        {
            string path = ErtHelper.GetErtPathForType(dmoType);

            // DmoInfo.Get runs only when the delegate is invoked, not at registration.
            Entry.CreateEntry(path, Entry.CurrentRoot, 
                new Func<object>(() => DmoInfo.Get(dmoType)), 
                "bo");
        }
    }
}
